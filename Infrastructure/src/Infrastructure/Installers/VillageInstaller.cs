/*
 * Adds no bindings of its own; InstallBindings has an empty body.
 */
using Zenject;

namespace Infrastructure.Installers
{
    public class VillageInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
        }
    }
}
