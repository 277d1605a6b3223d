using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using TorbeRo.Backup.Engine.Plan;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Copies of settings files made to be uploaded with a backup: CopyPlanSettings
    /// the plan's settings, CopyEngineSettings the engine settings without the listed plans, DeleteCopies()
    /// deletes the copies made.
    /// </summary>
    public static class SettingsFileCopies
    {
        private static readonly List<string> copies = new List<string>();

        /// <summary>A temporary copy of the plan's settings file, with passwords removed when asked.</summary>
        public static string CopyPlanSettings(BasePlan plan, bool removePasswords)
        {
            XDocument copy;
            using (var stream = new MemoryStream())
            {
                new XmlSerializer(plan.GetType()).Serialize(stream, plan);
                stream.Position = 0;
                copy = XDocument.Load(stream);
            }
            return Keep(copy, removePasswords);
        }

        /// <summary>A temporary copy of the engine settings without the given plans; null when there are none.</summary>
        public static string CopyEngineSettings(List<Guid> excludedPlans)
        {
            // Plans are files of their own (plans/), so engine.xml holds none to leave out.
            return File.Exists(EngineSettings.FileName) ? Keep(XDocument.Load(EngineSettings.FileName), true) : null;
        }

        /// <summary>Writes a copy to a temporary file, without the elements named ...Password when asked.</summary>
        private static string Keep(XDocument copy, bool removePasswords)
        {
            if (removePasswords)
            {
                copy.Descendants().Where(e => e.Name.LocalName.EndsWith("Password", StringComparison.Ordinal)).ToList()
                    .ForEach(e => e.Remove());
            }
            string file = Path.GetTempFileName();
            copy.Save(file);
            lock (copies)
            {
                copies.Add(file);
            }
            return file;
        }

        public static void DeleteCopies()
        {
            string[] files;
            lock (copies)
            {
                files = copies.ToArray();
                copies.Clear();
            }
            foreach (string file in files)
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    Logger.Warn("Cannot delete the settings copy " + file, ex);
                }
            }
        }
    }
}
