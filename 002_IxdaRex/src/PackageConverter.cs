/*
 * Allocates an array of count ConfigEditor<DeploymentToken.DeploymentScope> elements, all
 * default-valued; a negative count throws.
 */
namespace IxdaRex
{
    sealed class PackageConverter
    {
        static internal ConfigEditor<DeploymentToken.DeploymentScope>[] ReplaceRegistry (int count)
        {
            return new ConfigEditor<DeploymentToken.DeploymentScope> [count];
        }
    }
}
