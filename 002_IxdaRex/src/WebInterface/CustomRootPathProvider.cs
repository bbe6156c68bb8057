/*
 * Gives Nancy a fixed root path for web resources: GetRootPath returns the constructor's string
 * unchanged on every call.
 */
namespace WebInterface
{
  using Nancy;

  public class CustomRootPathProvider : IRootPathProvider
  {
    private string _rootWebResourcesPath;

    public CustomRootPathProvider(string rootWebResourcesPath)
    {
      _rootWebResourcesPath = rootWebResourcesPath;
    }

    public string GetRootPath()
    {
      string rootPath;

      rootPath = _rootWebResourcesPath;

      return rootPath;
    }
  }
}
