using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace TyrantSuite.Class
{
    /// <summary>
    /// Writes coloured lines to a RichTextBox log. The constructor leaves the box as it is, so
    /// several instances can write to the same box and a legend set in XAML stays in place.
    /// </summary>
    public class appendNewLineColour
    {
        private readonly RichTextBox box;

        public appendNewLineColour(RichTextBox box)
        {
            this.box = box;
        }

        /// <summary>
        /// Appends the text as a new paragraph in the given colour at the end of the box, then
        /// scrolls to it. bold writes the line in bold.
        /// </summary>
        public void setMessageCR(string text, Brush colour, bool bold)
        {
            Paragraph paragraph = new Paragraph(new Run(text))
            {
                Foreground = colour,
                FontWeight = bold ? FontWeights.Bold : FontWeights.Normal,
                Margin = new Thickness(0)
            };

            box.Document.Blocks.Add(paragraph);
            box.ScrollToEnd();
        }

        public void Clear()
        {
            box.Document.Blocks.Clear();
        }
    }
}
