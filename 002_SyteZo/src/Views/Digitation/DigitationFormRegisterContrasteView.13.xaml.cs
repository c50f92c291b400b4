using System.Windows;

namespace SyteZo.Views.Digitation
{
    public partial class DigitationFormRegisterContrasteView : Window
    {
    }
}
