/*
 * Saves a squad's window states as one JSON file per squad, in a subdirectory of
 * StubScope.AppDataDirectory, with the file name formatted from the squad's Guid. Save writes the
 * file and FindForSquad reads it back. Both resolve the same path through FilePathForSquad.
 */
using System.Collections.Generic;
using System.IO;

using Newtonsoft.Json;
using Seldevel.Persistence;

namespace IxdaRex.Mac
{
    public class WorkspaceState
    {
        public IEnumerable<WindowState> WindowStates { get; set; } = new List<WindowState>();

        static string _workspaceDirectory => Path.Combine(StubScope.AppDataDirectory, BuilderResolver.IncreaseConfig(10940));
        public string SquadGuid { get; set; }

        static string FilePathForSquad(ISquad squad)
        {
            return Path.Combine(_workspaceDirectory, string.Format(BuilderResolver.IncreaseConfig(10961), squad.Guid));
        }

        public static WorkspaceState FindForSquad(ISquad squad)
        {
            if (squad == null)
            {
                return null;
            }

            try
            {
                var filePath = FilePathForSquad(squad);

                if (File.Exists(filePath))
                {
					var json = File.ReadAllText(filePath);
					// TypeNameHandling.Auto matches the setting used in Save, so type metadata
					// written for values whose runtime type differs from the declared one is read
					// back.
					var workspaceState = JsonConvert.DeserializeObject<WorkspaceState>(json, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });

                    return workspaceState;
                }
            }
            catch
            {

            }

            // Reached for a null squad's path skip, a missing file, and any read or parse
            // exception swallowed by the empty catch, so callers get the same null in every case.
            return null;
        }

        public static void Save(ISquad squad, IEnumerable<WindowState> windowStates)
        {
            if (squad == null)
            {
                return;
            }

			var settings = new WorkspaceState { WindowStates = windowStates, SquadGuid = squad.Guid.ToString() };
			var json = JsonConvert.SerializeObject(settings, Formatting.Indented, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });

            var filePath = FilePathForSquad(squad);

            // Creates the workspace directory if it is absent and does nothing if it exists;
            // errors here and in the write are not caught and reach the caller.
            new System.IO.FileInfo(filePath).Directory.Create();

            File.WriteAllText(filePath, json);

        }
    }
}
