// A stand-in for ArcObjects, not the real library: the workspace factories (all open the same folder store).
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.DataSourcesGDB
{
    /// <summary>Opens a workspace folder (x.gdb) of the folder store.</summary>
    public class FileGDBWorkspaceFactory : IWorkspaceFactory
    {
        public IWorkspace OpenFromFile(string fileName, int hWnd)
        {
            return FileStore.OpenWorkspace(fileName);
        }
    }

    public class FileGDBWorkspaceFactoryClass : FileGDBWorkspaceFactory { }

    /// <summary>Opens a workspace folder named x.mdb: the same folder store as a file geodatabase.</summary>
    public class AccessWorkspaceFactoryClass : FileGDBWorkspaceFactory { }

    /// <summary>Opens a workspace folder named x.sde: the same folder store as a file geodatabase.</summary>
    public class SdeWorkspaceFactoryClass : FileGDBWorkspaceFactory { }
}
