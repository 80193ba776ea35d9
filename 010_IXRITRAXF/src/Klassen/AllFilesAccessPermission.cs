/*
 * Implements IAllFilesAccessPermission by forwarding each call to whatever implementation
 * DependencyService resolves for that interface, so the version check, the permission request and
 * the permission test all run in the platform code.
 */
using IXRITRA.XF.Funktionen.Interfaces;
using Xamarin.Forms;

namespace IXRITRA.XF.Klassen
{
    public class AllFilesAccessPermission : IAllFilesAccessPermission
    {
        public bool MindestAndroidVersion()
        {
            return DependencyService.Get<IAllFilesAccessPermission>().MindestAndroidVersion();
        }

        public void RechteAnfordern()
        {
            DependencyService.Get<IAllFilesAccessPermission>().RechteAnfordern();
        }

        public bool RechteVorhanden()
        {
            return DependencyService.Get<IAllFilesAccessPermission>().RechteVorhanden();
        }
    }
}
