/*
 * Edit-mode shop loader that reads and writes the same shop file under Assets/Resources/Base/XML
 * as ExportShopItem. Ticking export or import makes the next Update run that step, and the step
 * clears its own flag.
 */
using UnityEngine;
using System.Linq.Expressions;
using System.IO;

using System.Xml.Serialization;

using static XMLStructure;

[ExecuteInEditMode]
public class ExportShopMiniGolf : MonoBehaviour
{
	public XMLStructure.ShopItems shop;


    public bool import = false;
    public bool export = false;

    public void Update()
    {
        // Export runs before import, so with both ticked the current data is saved and then
        // reloaded.
        if(export)
        {
            Export();
        }
        if(import)
        {
            Import();
        }
    }

	protected virtual void Export()
	{
		string dir = Path.Combine("Assets", "Resources");
		dir = Path.Combine(dir,"Base");
		dir = Path.Combine(dir,"XML");
		XMLManager.SaveXml(dir, "shop", shop);

        export = false;
	}

	protected virtual void Import()
	{
		string dir = Path.Combine("Assets", "Resources");
		dir = Path.Combine(dir,"Base");
		dir = Path.Combine(dir,"XML");
		dir = Path.Combine(dir,"shop");
		shop = XMLManager.OpenXml<XMLStructure.ShopItems>(dir);
        import = false;
	}
}
