/*
 * Saves or loads the petanque settings as XML under Assets/Resources/Petanque/XML from the editor,
 * driven by two inspector flags.
 */
using UnityEngine;
using System.IO;

/// <summary>
/// ExecuteInEditMode lets Update run outside play mode, so ticking a flag acts as a one-shot
/// button.
/// </summary>
[ExecuteInEditMode]
public class ExportSettings : MonoBehaviour {

    public XMLStructure.Petanque settings;
    public bool import, export;

    public PetanqueManager PM;
    public PetanqueIAManager PIAM;

    public void Update() {
        if (export) {
            string localPath = Path.Combine("Assets", "Resources");
            localPath = Path.Combine(localPath, "Petanque");
            localPath = Path.Combine(localPath, "XML");

            XMLManager.SaveXml<XMLStructure.Petanque>(localPath, "settings", settings);

            // Clearing the flag stops the next frame from writing again. If both flags are set,
            // export runs before import.
            export = false;
        }

        if (import) {
            string localPath = Path.Combine("Assets", "Resources");
            localPath = Path.Combine(localPath, "Petanque");
            localPath = Path.Combine(localPath, "XML");
            localPath = Path.Combine(localPath, "settings");

            settings = XMLManager.OpenXml<XMLStructure.Petanque>(localPath);

            import = false;
        }
    }
}
