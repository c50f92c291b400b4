// Stand-in for the FontAwesome.Sharp library (not served by any registry here):
// the IconChar members SelviViaApp uses and an IconBlock that shows them as plain symbols.
using System.Windows;
using System.Windows.Controls;

namespace FontAwesome.Sharp
{
    public enum IconChar { None, BoxesPacking, Gear, HouseUser, Keyboard, PeopleGroup, User }

    /// <summary>TextBlock que muestra el icono como un símbolo Unicode.</summary>
    public class IconBlock : TextBlock
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            "Icon", typeof(IconChar), typeof(IconBlock), new PropertyMetadata(IconChar.None, (d, e) =>
                ((IconBlock)d).Text = Symbol((IconChar)e.NewValue)));

        public IconChar Icon
        {
            get => (IconChar)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        private static string Symbol(IconChar icon)
        {
            switch (icon)
            {
                case IconChar.BoxesPacking: return "📦";
                case IconChar.Gear: return "⚙";
                case IconChar.HouseUser: return "⌂";
                case IconChar.Keyboard: return "⌨";
                case IconChar.PeopleGroup: return "👥";
                case IconChar.User: return "👤";
                default: return string.Empty;
            }
        }
    }
}
