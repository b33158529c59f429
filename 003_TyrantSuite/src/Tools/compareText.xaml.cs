using DiffPlex;
using DiffPlex.DiffBuilder;
using DiffPlex.DiffBuilder.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace TyrantSuite.Tools
{
    public partial class compareText : UserControl
    {
        public compareText()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Array.Resize in compare pads the shorter side with null entries. This maps them to an
        /// empty string, so the diff sees an added or removed line instead of a null argument.
        /// </summary>
        private String nullVerification(String str)
        {
            if (str == null)
            {
                return "";
            }
            return str;
        }

        /// <summary>
        /// Compares a single line pair and appends the coloured result to the output box, followed
        /// by one newline.
        /// </summary>
        private void compareLine(String original, String changed)
        {
            var builder = new SideBySideDiffBuilder(new Differ());
            // Both false flags keep whitespace and letter case significant, so a change in spacing
            // or case shows as a difference.
            var model = builder.BuildDiffModel(nullVerification(original), nullVerification(changed), false, false);

            try
            {
                // Each call passes one line per side, so only Lines[0] is read. No sub-pieces
                // means the line has no word-level breakdown, and it is written whole. A line only
                // in the changed text has an imaginary old side with no text, so the new side's
                // line is written in yellow with black lettering. A line only in the original is
                // deleted and written in red. Any other line is written in the plain style.
                if (model.OldText.Lines[0].SubPieces.Count == 0)
                {
                    var lineType = model.OldText.Lines[0].Type;
                    var tr1 = new TextRange(rtbRemovalAddition.Document.ContentEnd, rtbRemovalAddition.Document.ContentEnd) { Text = lineType == ChangeType.Imaginary ? model.NewText.Lines[0].Text : model.OldText.Lines[0].Text };
                    tr1.ApplyPropertyValue(TextElement.BackgroundProperty, new SolidColorBrush(lineType == ChangeType.Imaginary ? Colors.Yellow : lineType == ChangeType.Deleted ? Colors.Red : Colors.Transparent));
                    tr1.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(lineType == ChangeType.Imaginary ? Colors.Black : Colors.White));
                }
                else
                {
                    for (int i = 0; i < model.OldText.Lines[0].SubPieces.Count; i++)
                    {
                        var type = model.OldText.Lines[0].SubPieces[i].Type;
                        var text = model.OldText.Lines[0].SubPieces[i].Text;
                        // This takes the new side's piece at the same index. It relies on both
                        // sides having matching piece counts.
                        var text1 = model.NewText.Lines[0].SubPieces[i].Text;

                        if (type == ChangeType.Unchanged)
                        {
                            var tr1 = new TextRange(rtbRemovalAddition.Document.ContentEnd, rtbRemovalAddition.Document.ContentEnd) { Text = text };
                            tr1.ApplyPropertyValue(TextElement.BackgroundProperty, new SolidColorBrush(Colors.Transparent));
                            tr1.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(Colors.White));
                        }
                        else if (type == ChangeType.Deleted)
                        {
                            var tr = new TextRange(rtbRemovalAddition.Document.ContentEnd, rtbRemovalAddition.Document.ContentEnd) { Text = text };
                            tr.ApplyPropertyValue(TextElement.BackgroundProperty, new SolidColorBrush(Colors.Red));
                            tr.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(Colors.White));
                            // The old side never marks a piece as inserted. A replaced word is
                            // deleted here and inserted on the new side at the same index, so the
                            // new word follows the old one in blue.
                            if (model.NewText.Lines[0].SubPieces[i].Type == ChangeType.Inserted)
                            {
                                var tr2 = new TextRange(rtbRemovalAddition.Document.ContentEnd, rtbRemovalAddition.Document.ContentEnd) { Text = text1 };
                                tr2.ApplyPropertyValue(TextElement.BackgroundProperty, new SolidColorBrush(Colors.Blue));
                                tr2.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(Colors.White));
                            }
                        }
                        else if (type == ChangeType.Inserted)
                        {
                            var tr = new TextRange(rtbRemovalAddition.Document.ContentEnd, rtbRemovalAddition.Document.ContentEnd) { Text = text };
                            tr.ApplyPropertyValue(TextElement.BackgroundProperty, new SolidColorBrush(Colors.Blue));
                            tr.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(Colors.White));
                        }
                        else if (type == ChangeType.Modified)
                        {
                            var tr = new TextRange(rtbRemovalAddition.Document.ContentEnd, rtbRemovalAddition.Document.ContentEnd) { Text = text };
                            tr.ApplyPropertyValue(TextElement.BackgroundProperty, new SolidColorBrush(Colors.Pink));
                            tr.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(Colors.White));
                        }
                        else if (type == ChangeType.Imaginary)
                        {
                            // An imaginary piece has no text on the old side, so the text shown
                            // comes from the new side, in yellow with black lettering.
                            var tr = new TextRange(rtbRemovalAddition.Document.ContentEnd, rtbRemovalAddition.Document.ContentEnd) { Text = text1 };
                            tr.ApplyPropertyValue(TextElement.BackgroundProperty, new SolidColorBrush(Colors.Yellow));
                            tr.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(Colors.Black));
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Written outside the try, so every compared line ends with a newline even when the
            // body threw partway through.
            rtbRemovalAddition.AppendText(Environment.NewLine);
        }

        private void compare()
        {
            // [..^1] drops the empty piece after the line break that a RichTextBox range always
            // ends with, so it does not become an extra empty line. Trailing spaces and blank
            // lines are kept and compared.
            var originalLines = new TextRange(rtbOriginalText.Document.ContentStart, rtbOriginalText.Document.ContentEnd).Text.Split(new[] { Environment.NewLine }, StringSplitOptions.None)[..^1];
            var changedLines = new TextRange(rtbChangedText.Document.ContentStart, rtbChangedText.Document.ContentEnd).Text.Split(new[] { Environment.NewLine }, StringSplitOptions.None)[..^1];

            // Output length follows the longer text. Comparing 3 lines against 5 gives 5 output
            // lines.
            var maxlen = Math.Max(originalLines.Length, changedLines.Length);

            // The text is split a second time to get separate arrays for resizing, which leaves
            // originalLines and changedLines at their own lengths.
            var originalPadded = new TextRange(rtbOriginalText.Document.ContentStart, rtbOriginalText.Document.ContentEnd).Text.Split(new[] { Environment.NewLine }, StringSplitOptions.None)[..^1];
            var changedPadded = new TextRange(rtbChangedText.Document.ContentStart, rtbChangedText.Document.ContentEnd).Text.Split(new[] { Environment.NewLine }, StringSplitOptions.None)[..^1];

            // Growing an array fills the new slots with null. In the 3 against 5 case,
            // originalPadded gets two nulls at the end, and nullVerification turns them into "".
            Array.Resize(ref originalPadded, maxlen);
            Array.Resize(ref changedPadded, maxlen);

            // Earlier results are cleared first, because compareLine only appends.
            rtbRemovalAddition.Document.Blocks.Clear();

            for (Int32 i = 0; i < maxlen; i++)
            {
                compareLine(originalPadded[i], changedPadded[i]);
            }
        }

        private void btnCompare_Click(object sender, RoutedEventArgs e)
        {
            compare();
        }
    }
}
