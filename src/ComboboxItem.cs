/*
 * Pairs display text with a value for a list control. ToString returns the text, so the control
 * shows it, and GetValue returns the stored value.
 */
namespace zalbenix
{
   public class ComboboxItem
    {
        public string Text { get; set; }
        public string Value { get; set; }

        public ComboboxItem()
        {
            Text = "";
            Value = "";
        }

        public ComboboxItem(string Text,string Value)
        {
            this.Text = Text;
            this.Value = Value;
        }

        /// <summary>
        /// Copies both strings from item, so item must not be null.
        /// </summary>
        public ComboboxItem(ComboboxItem item)
        {
            Text = item.Text;
            Value = item.Value;
        }
        public override string ToString()
        {
            return Text;
        }

        public string GetValue()
        {
            return Value;
        }
    }
  
}
