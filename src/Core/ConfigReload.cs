using System.IO;
using BepInEx;
using BepInEx.Logging;

namespace BetterCamera.Core
{
    /// <summary>
    /// Reloads the plug-in's config whenever its file changes on disk, so edited values take effect
    /// without a restart.
    /// </summary>
    internal static class ConfigReload
    {
        private static FileSystemWatcher? _watcher;

        public static void Watch(BaseUnityPlugin plugin, ManualLogSource logger)
        {
            Stop();
            var path = Path.GetFullPath(plugin.Config.ConfigFilePath);
            _watcher = new FileSystemWatcher(Path.GetDirectoryName(path)!, Path.GetFileName(path))
            {
                NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.Size | NotifyFilters.FileName,
            };
            FileSystemEventHandler reload = (_, _) =>
            {
                try
                {
                    plugin.Config.Reload();
                }
                catch (IOException e)
                {
                    // The file may still be held by the editor that saved it; the next change
                    // event reads it again.
                    logger.LogWarning("Config reload failed: " + e.Message);
                }
            };
            _watcher.Changed += reload;
            _watcher.Created += reload;
            _watcher.Renamed += (sender, e) => reload(sender, e);
            _watcher.EnableRaisingEvents = true;
        }

        public static void Stop()
        {
            _watcher?.Dispose();
            _watcher = null;
        }
    }
}
