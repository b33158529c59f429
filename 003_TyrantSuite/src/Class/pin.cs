namespace TyrantSuite.Class
{
    /// <summary>
    /// One row of a wiring table. They are properties, not fields, because the GridView columns
    /// bind to them.
    /// </summary>
    public class pin
    {
        public int con1 { get; set; }
        public int con2 { get; set; }
        public string colour { get; set; } = string.Empty;
        public string function { get; set; } = string.Empty;
    }
}
