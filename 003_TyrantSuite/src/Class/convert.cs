using System;
using System.Windows.Controls;

namespace TyrantSuite.Class
{
    public static class convert
    {
        /// <summary>
        /// Parses the box's text and clamps it to min..max. Text that does not parse, such as
        /// pasted letters or an empty box, gives min. It never throws.
        /// </summary>
        public static int StringToInt(TextBox box, int min, int max)
        {
            if (!int.TryParse(box.Text, out int value))
                return min;

            return Math.Max(min, Math.Min(max, value));
        }
    }
}
