/*
 * An empty interface: implementers have no members to provide.
 */
using VelneTia.Mobile.ViewModels;
using Xamarin.Forms;

namespace VelneTia.Mobile.Services
{
    public interface IPhotoService
    {

    }
}
