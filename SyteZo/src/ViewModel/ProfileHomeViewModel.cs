/*
 * Declares ProfileHomeViewModel, a ViewModelBase subclass with no members of its own.
 */
namespace SyteZo.ViewModel
{
    public class ProfileHomeViewModel : ViewModelBase
    {
    }
}
