namespace UserIUtils.UserControls
{
    using System.Windows.Forms;
    using DevExpress.XtraEditors;

    /// <summary>
    /// Text field that accepts only the characters its TypeValue allows.
    /// </summary>
    public class AuthorTextEdit : TextEdit
    {
        /// <summary>
        /// Kind of data the field takes; Text, the default, takes any character.
        /// </summary>
        public TypeTextData TypeValue { get; set; } = TypeTextData.Text;

        /// <summary>
        /// Whether an empty value is valid; the forms check it when they validate their input.
        /// </summary>
        public bool ValidInNull { get; set; } = true;

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Control characters (Backspace, clipboard keys) always pass; a refused character is
            // not typed.
            if (!char.IsControl(e.KeyChar) && !IsAllowed(e.KeyChar))
                e.Handled = true;
            base.OnKeyPress(e);
        }

        private bool IsAllowed(char symbol)
        {
            switch (TypeValue)
            {
                // Digits and DecNumber are the same value as Integer.
                case TypeTextData.Integer:
                case TypeTextData.Day:
                    return char.IsDigit(symbol);
                case TypeTextData.IntegerText:
                    return char.IsLetterOrDigit(symbol) || char.IsWhiteSpace(symbol);
                default:
                    return true;
            }
        }
    }
}
