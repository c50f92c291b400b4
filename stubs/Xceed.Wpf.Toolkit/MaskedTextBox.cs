// Stand-in for the Xceed.Wpf.Toolkit library (not served by any registry here):
// only MaskedTextBox with Mask and PromptChar, as SelviViaApp uses it.
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// TextBox con máscara: '0' acepta un dígito, '9' un dígito o espacio, 'L' una letra,
    /// '?' una letra o espacio, 'A' letra o dígito, 'a' letra, dígito o espacio, '&amp;' y 'C'
    /// cualquier carácter; los demás caracteres de la máscara son literales fijos. Las
    /// posiciones vacías muestran PromptChar.
    /// </summary>
    public class MaskedTextBox : TextBox
    {
        public static readonly DependencyProperty MaskProperty = DependencyProperty.Register(
            "Mask", typeof(string), typeof(MaskedTextBox), new PropertyMetadata(string.Empty, (d, e) => ((MaskedTextBox)d).Reset()));

        public static readonly DependencyProperty PromptCharProperty = DependencyProperty.Register(
            "PromptChar", typeof(char), typeof(MaskedTextBox), new PropertyMetadata('_', (d, e) => ((MaskedTextBox)d).Reset()));

        public string Mask
        {
            get => (string)GetValue(MaskProperty);
            set => SetValue(MaskProperty, value);
        }

        public char PromptChar
        {
            get => (char)GetValue(PromptCharProperty);
            set => SetValue(PromptCharProperty, value);
        }

        public MaskedTextBox()
        {
            DataObject.AddPastingHandler(this, OnPaste);
        }

        /// <summary>
        /// Only these eight characters are editable. '#', '&lt;', '&gt;' and '\' are plain literals
        /// here, unlike the Xceed control, which follows the .NET MaskedTextProvider rules for
        /// them.
        /// </summary>
        private static bool IsEditable(char m) => "09L?Aa&C".IndexOf(m) >= 0;

        /// <summary>
        /// No position is required, and there is no Value or MaskCompleted, unlike the Xceed
        /// control. Text, with its prompt characters and literals, is the only output.
        /// </summary>
        private static bool Accepts(char m, char c)
        {
            switch (m)
            {
                case '0': return char.IsDigit(c);
                case '9': return char.IsDigit(c) || c == ' ';
                case 'L': return char.IsLetter(c);
                case '?': return char.IsLetter(c) || c == ' ';
                case 'A': return char.IsLetterOrDigit(c);
                case 'a': return char.IsLetterOrDigit(c) || c == ' ';
                default: return true;
            }
        }

        private void Reset()
        {
            if (string.IsNullOrEmpty(Mask)) return;
            var sb = new StringBuilder();
            foreach (char m in Mask) sb.Append(IsEditable(m) ? PromptChar : m);
            Text = sb.ToString();
        }

        /// <summary>Escribe los caracteres desde la posición dada, saltando literales; devuelve la nueva posición o -1 si alguno no cabe.</summary>
        private int Place(string input, int pos)
        {
            if (string.IsNullOrEmpty(Mask)) return -1;
            if (Text.Length != Mask.Length) Reset();
            var chars = Text.ToCharArray();
            foreach (char c in input)
            {
                while (pos < Mask.Length && !IsEditable(Mask[pos]))
                {
                    if (c == Mask[pos]) break;
                    pos++;
                }
                if (pos >= Mask.Length) return -1;
                if (!IsEditable(Mask[pos])) { pos++; continue; }
                if (!Accepts(Mask[pos], c)) return -1;
                chars[pos++] = c;
            }
            Text = new string(chars);
            return pos;
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (!string.IsNullOrEmpty(Mask))
            {
                e.Handled = true;
                int pos = Place(e.Text, SelectionStart);
                if (pos >= 0) CaretIndex = pos;
                return;
            }
            base.OnPreviewTextInput(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (!string.IsNullOrEmpty(Mask) && (e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Space))
            {
                if (e.Key == Key.Space) { e.Handled = true; int p = Place(" ", SelectionStart); if (p >= 0) CaretIndex = p; return; }
                int pos = e.Key == Key.Back ? SelectionStart - 1 : SelectionStart;
                if (pos >= 0 && pos < Mask.Length && Text.Length == Mask.Length)
                {
                    var chars = Text.ToCharArray();
                    if (IsEditable(Mask[pos])) chars[pos] = PromptChar;
                    Text = new string(chars);
                    CaretIndex = pos;
                }
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }

        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            if (string.IsNullOrEmpty(Mask)) return;
            e.CancelCommand();
            if (e.DataObject.GetData(typeof(string)) is string pasted)
            {
                int pos = Place(pasted, SelectionStart);
                if (pos >= 0) CaretIndex = pos;
            }
        }
    }
}
