/*
 * Finds mod DLLs, creates their IMod types and keeps each one as a ModEntry with an order
 * priority. loadMods runs once. triggerEnable enables entries in ascending priority, and while
 * each entry enables it is set as the mod context on AssetManager and InputManager. triggerDisable
 * disables entries in descending priority. Whether a mod is switched on lives in Settings, keyed
 * by its Identifier, while ModEntry.isEnabled records whether onEnabled has run, so enable and
 * disable calls alternate and are not repeated.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using UnityEngine;

public class ModManager
{
    private static ModManager __instance;

    public static ModManager Instance
    {
        get
        {
            if (__instance == null)
            {
                __instance = new ModManager();
            }
            return __instance;

        }

    }

    private List<ModEntry> modEntries = new List<ModEntry>();

    private ModManager()
    {
    }

    internal void loadMods()
    {
        // The guard checks only the entry count, so if no mods were found a second call scans
        // again, and mods added through addMod beforehand block loading.
        if (modEntries.Count > 0)
        {
            Debug.LogError("The mods have already been loaded!");
            return;
        }

        // Every .dll in modsPath and all of its subfolders.
        string[] dllPaths = Directory.GetFiles(GameController.modsPath, "*.dll", SearchOption.AllDirectories);
        foreach (string path in dllPaths)
        {
            // A failure in one file is logged and ends that file only; mods already added from it
            // stay, and other files still load.
            try
            {
                Assembly assembly = Assembly.LoadFile(path);
                foreach (var type in assembly.GetExportedTypes())
                {
                    // Only concrete types that implement IMod are created; a type without a public
                    // parameterless constructor makes Activator throw, which the catch below
                    // handles.
                    if (type.IsAbstract || !typeof(IMod).IsAssignableFrom(type))
                    {
                        continue;
                    }

                    IMod mod = Activator.CreateInstance(type) as IMod;
                    if (mod == null)
                    {
                        continue;
                    }

                    // Settings are keyed by Identifier, so a mod without one is skipped.
                    if (mod.Identifier == null)
                    {
                        Debug.LogError("The Indentifier property for this mod is null - " + path);
                        continue;
                    }

                    Debug.Log("Loaded mod " + mod.Identifier);
                    addMod(mod);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Couldn't load mod " + path + " - " + e);
            }
        }
    }

    /// <summary>
    /// No duplicate check; the same mod added twice gets two entries.
    /// </summary>
    public void addMod(IMod mod, int orderPriority = 0)
    {
        modEntries.Add(new ModEntry(mod, orderPriority));
    }

    public ReadOnlyCollection<ModEntry> getModEntries()
    {
        return modEntries.AsReadOnly();
    }

    public void triggerEnable()
    {
        
        if (Settings.Instance.disableAllMods)
        {
            return;
        }

        int i = 0;
        // Sorts a copy so modEntries keeps load order; List.Sort is unstable, so mods with equal
        // priority may run in any order.
        List<ModEntry> sortedList = new List<ModEntry>(modEntries);
        sortedList.Sort((x, y) => x.orderPriority.CompareTo(y.orderPriority));
        for (int j = 0; j < sortedList.Count; j++)
        {
            ModEntry modEntry = sortedList[j];

            // Set before enableMod so both managers see this entry as the current mod while its
            // onEnabled runs.
            ScriptableSingleton<AssetManager>.Instance.modContext = modEntry;
            ScriptableSingleton<InputManager>.Instance.modContext = modEntry;

            if (modEntry.enableMod())
            {
                Debug.Log("Enabled mod " + modEntry.mod.Identifier);
                i++;
            }
        }
        // Cleared after the loop so later calls are not tied to the last mod.
        ScriptableSingleton<AssetManager>.Instance.modContext = null;
        ScriptableSingleton<InputManager>.Instance.modContext = null;
    }

    public void triggerDisable()
    {
        List<ModEntry> sortedList = new List<ModEntry>(modEntries);
        // Descending priority, the reverse of enable order.
        sortedList.Sort((x, y) => y.orderPriority.CompareTo(x.orderPriority));
        foreach (ModEntry modEntry in sortedList)
        {
            modEntry.disableMod();
        }
    }

    public class ModEntry
    {
        public IMod mod { get; private set; }
        public int orderPriority { get; private set; }
        public bool isEnabled { get; private set; }

        public ModEntry(IMod mod, int orderPriority)
        {
            this.mod = mod;
            this.orderPriority = orderPriority;
        }

        /// <summary>
        /// The choice is saved to Settings first, so it takes effect on a later triggerEnable even
        /// when disableAllMods stops it from applying now.
        /// </summary>
        public void setActive(bool active)
        {
            Settings.Instance.setModActive(mod.Identifier, active);
            if (Settings.Instance.disableAllMods)
            {
                return;
            }

            if (active)
            {
                this.enableMod();
            }
            else
            {
                this.disableMod();
            }
        }

        public bool isActive()
        {
            return Settings.Instance.isModActive(mod.Identifier);
        }

        public bool enableMod()
        {
            // Returns false when the mod is already enabled or is switched off in Settings.
            if (isEnabled || !isActive())
            {
                return false;
            }
            // Set before onEnabled, so it stays true when onEnabled throws, and a later disableMod
            // still calls onDisabled.
            isEnabled = true;
            try
            {
                mod.onEnabled();
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to enable mod \"" + mod.Name + "\" - " + e);
            }
            return false;
        }

        public bool disableMod()
        {
            if (!isEnabled)
            {
                return false;
            }
            // Cleared before onDisabled, so a throwing onDisabled still leaves the entry disabled.
            isEnabled = false;
            try
            {
                mod.onDisabled();
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to disable mod \"" + mod.Name + "\" - " + e);
            }
            return false;
        }
    }
}
