/*
 * Handles clicks on hero equipment buttons, each of which carries an id for a head, chest or tool
 * piece. The interface's equipped slots are objects with this same component, and their id fields
 * record what the hero currently wears. A normal click compares the button's id with the slot's id
 * to decide between equipping the piece and reverting to the hero's default piece from the heroes
 * model. Each click first clears the previous highlight for that body part, then updates the slot
 * id, the preview sprite and the hero, and finally refreshes the set preview and the full-set
 * check. ClickButtonSet resolves a set into its three pieces and drives the FromSet variants,
 * which always equip rather than toggle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static XMLStructure;

public class CityBuilderButtonHead : MonoBehaviour {

    /// <summary>
    /// Hero whose look is changed; its saved name is also the key used to find its default pieces
    /// in HerosModel.listHero.
    /// </summary>
    public CityBuilderHero hero;
    /// <summary>
    /// On an item button, the piece this button equips; on the interface's equipped slot, the piece
    /// currently worn. An empty value means the button has no piece for this body part, and a click
    /// then takes the revert path.
    /// </summary>
    public string idHead;
    public string idChest;
    public string idTool;
    public string idSet;
	
    /// <summary>
    /// Supplies the equipped slots, listButton (every equipment button, searched for highlights and
    /// ids) and the preview and set-check methods called after each change.
    /// </summary>
    public CityBuilderInterfaceHeros interfacehero;

    public void ClickButtonHead()
    {
        // The equipped slot keeps its "selected" highlight only when the clicked id contains
        // "hero"; any other id clears it before the new choice is applied.
        if (!idHead.Contains("hero"))
        {
            interfacehero.equippedHat.transform.FindChild("selected").gameObject.SetActive(false);
        }

        // Of the highlighted buttons, only the first one with a non-empty idHead is unhighlighted.
        // Buttons whose idHead is empty are skipped, so chest and tool highlights survive a head
        // click.
        List<GameObject> lGo = interfacehero.listButton.FindAll(x => x.transform.FindChild("selected").gameObject.activeSelf);
        for (int i = 0; i < lGo.Count; i++)
        {
            if (!string.IsNullOrEmpty(lGo[i].GetComponent<CityBuilderButtonHead>().idHead))
            {
                lGo[i].transform.FindChild("selected").gameObject.SetActive(false);
                break;
            }
        }
        lGo.Clear();
        // Clicking the piece already worn, or a button with no head id, toggles back to the
        // default. The slot's id is reset to the hero's headSet, looked up by the saved hero name,
        // and the preview is given the generic "hat" key.
        if (string.Equals(interfacehero.equippedHat.GetComponent<CityBuilderButtonHead>().idHead, idHead) || string.IsNullOrEmpty(idHead))
        {
            transform.FindChild("selected").gameObject.SetActive(false);
            interfacehero.equippedHat.GetComponent<CityBuilderButtonHead>().idHead = CityBuilderProfileManager.HerosModel.listHero.Find(x => x.name == hero.myHeroSave.name).headSet;
            interfacehero.UpdatePreviewItemSprite(CityBuilderInterfaceHeros.BodyPart.Hat, "hat");
            hero.ChangeHead(CityBuilderProfileManager.HerosModel.listHero.Find(x => x.name == hero.myHeroSave.name).headSet);
        }
        else
        {
            // Otherwise this button becomes the highlighted head and its id is written to the
            // slot, so a second click on the same button takes the revert path above.
            transform.FindChild("selected").gameObject.SetActive(true);
            interfacehero.equippedHat.GetComponent<CityBuilderButtonHead>().idHead = idHead;
            interfacehero.UpdatePreviewItemSprite(CityBuilderInterfaceHeros.BodyPart.Hat, idHead);
            hero.ChangeHead(idHead);
        }

        // Runs after every head change so that the set preview and the full-set check see the new
        // slot ids; false marks a single-piece click rather than a set.
        interfacehero.LoadHetSetPreview(hero.Name);
        interfacehero.CheckFullSetEquipped(hero, false);
    }

    public void ClickButtonChest()
    {

        if (!idChest.Contains("hero"))
        {
            interfacehero.equippedChest.transform.FindChild("selected").gameObject.SetActive(false);
        }

        List<GameObject> lGo = interfacehero.listButton.FindAll(x => x.transform.FindChild("selected").gameObject.activeSelf);
        for (int i = 0; i < lGo.Count; i++)
        {
            if (!string.IsNullOrEmpty(lGo[i].GetComponent<CityBuilderButtonHead>().idChest))
            {
                lGo[i].transform.FindChild("selected").gameObject.SetActive(false);
                break;
            }
        }
        lGo.Clear();
        // Same toggle rule as ClickButtonHead. On revert, the slot records the hero's chestSet
        // while the preview and the hero receive the key "chest".
        if (string.Equals(interfacehero.equippedChest.GetComponent<CityBuilderButtonHead>().idChest, idChest) || string.IsNullOrEmpty(idChest))
        {
            transform.FindChild("selected").gameObject.SetActive(false);
            interfacehero.equippedChest.GetComponent<CityBuilderButtonHead>().idChest = CityBuilderProfileManager.HerosModel.listHero.Find(x => x.name == hero.myHeroSave.name).chestSet;
            interfacehero.UpdatePreviewItemSprite(CityBuilderInterfaceHeros.BodyPart.Chest, "chest");
            hero.ChangeChest("chest");
        }
        else
        {
            transform.FindChild("selected").gameObject.SetActive(true);
            interfacehero.equippedChest.GetComponent<CityBuilderButtonHead>().idChest = idChest;
            interfacehero.UpdatePreviewItemSprite(CityBuilderInterfaceHeros.BodyPart.Chest, idChest);
            hero.ChangeChest(idChest);
        }

        interfacehero.LoadHetSetPreview(hero.Name);
        interfacehero.CheckFullSetEquipped(hero, false);
    }

    public void ClickButtonTool()
    {
        if (!idTool.Contains("hero"))
        {
            interfacehero.equippedTool.transform.FindChild("selected").gameObject.SetActive(false);
        }

        List<GameObject> lGo = interfacehero.listButton.FindAll(x => x.transform.FindChild("selected").gameObject.activeSelf);
        for (int i = 0; i < lGo.Count; i++)
        {
            if (!string.IsNullOrEmpty(lGo[i].GetComponent<CityBuilderButtonHead>().idTool))
            {
                lGo[i].transform.FindChild("selected").gameObject.SetActive(false);
                break;
            }
        }
        lGo.Clear();
        // Same toggle rule for tools. On revert, the slot records the hero's toolSet while the
        // preview and the hero receive the key "tool".
        if (string.Equals(interfacehero.equippedTool.GetComponent<CityBuilderButtonHead>().idTool, idTool) || string.IsNullOrEmpty(idTool))
        {
            transform.FindChild("selected").gameObject.SetActive(false);
            interfacehero.equippedTool.GetComponent<CityBuilderButtonHead>().idTool = CityBuilderProfileManager.HerosModel.listHero.Find(x => x.name == hero.myHeroSave.name).toolSet;
            interfacehero.UpdatePreviewItemSprite(CityBuilderInterfaceHeros.BodyPart.Tool, "tool");
            hero.ChangeTool("tool");
        }
        else
        {
            transform.FindChild("selected").gameObject.SetActive(true);
            interfacehero.equippedTool.GetComponent<CityBuilderButtonHead>().idTool = idTool;
            interfacehero.UpdatePreviewItemSprite(CityBuilderInterfaceHeros.BodyPart.Tool, idTool);
            hero.ChangeTool(idTool);
        }

        interfacehero.LoadHetSetPreview(hero.Name);
        interfacehero.CheckFullSetEquipped(hero, false);
    }

    /// <summary>
    /// Set-driven head equip: it clears highlights like ClickButtonHead but never toggles, so a
    /// piece already worn stays equipped, and the full-set check is told the change came from a
    /// set.
    /// </summary>
    public void ClickButtonHeadFromSet()
    {
        if (!idHead.Contains("hero"))
        {
            interfacehero.equippedHat.transform.FindChild("selected").gameObject.SetActive(false);
        }

        List<GameObject> lGo = interfacehero.listButton.FindAll(x => x.transform.FindChild("selected").gameObject.activeSelf);
        for (int i = 0; i < lGo.Count; i++)
        {
            if (!string.IsNullOrEmpty(lGo[i].GetComponent<CityBuilderButtonHead>().idHead))
            {
                lGo[i].transform.FindChild("selected").gameObject.SetActive(false);
                break;
            }
        }
        lGo.Clear();
               
        transform.FindChild("selected").gameObject.SetActive(true);
        interfacehero.equippedHat.GetComponent<CityBuilderButtonHead>().idHead = idHead;
        interfacehero.UpdatePreviewItemSprite(CityBuilderInterfaceHeros.BodyPart.Hat, idHead);
        hero.ChangeHead(idHead);
        interfacehero.LoadHetSetPreview(hero.Name);
        interfacehero.CheckFullSetEquipped(hero, true);
    }

    /// <summary>
    /// Chest counterpart of ClickButtonHeadFromSet: it always highlights and equips idChest.
    /// </summary>
    public void ClickButtonChestFromSet()
    {

        if (!idChest.Contains("hero"))
        {
            interfacehero.equippedChest.transform.FindChild("selected").gameObject.SetActive(false);
        }

        List<GameObject> lGo = interfacehero.listButton.FindAll(x => x.transform.FindChild("selected").gameObject.activeSelf);
        for (int i = 0; i < lGo.Count; i++)
        {
            if (!string.IsNullOrEmpty(lGo[i].GetComponent<CityBuilderButtonHead>().idChest))
            {
                lGo[i].transform.FindChild("selected").gameObject.SetActive(false);
                break;
            }
        }
        lGo.Clear();
        
        transform.FindChild("selected").gameObject.SetActive(true);
        interfacehero.equippedChest.GetComponent<CityBuilderButtonHead>().idChest = idChest;
        interfacehero.UpdatePreviewItemSprite(CityBuilderInterfaceHeros.BodyPart.Chest, idChest);
        hero.ChangeChest(idChest);

        interfacehero.LoadHetSetPreview(hero.Name);
        interfacehero.CheckFullSetEquipped(hero, true);
    }

    /// <summary>
    /// Tool counterpart of ClickButtonHeadFromSet: it always highlights and equips idTool.
    /// </summary>
    public void ClickButtonToolFromSet()
    {
        if (!idTool.Contains("hero"))
        {
            interfacehero.equippedTool.transform.FindChild("selected").gameObject.SetActive(false);
        }

        List<GameObject> lGo = interfacehero.listButton.FindAll(x => x.transform.FindChild("selected").gameObject.activeSelf);
        for (int i = 0; i < lGo.Count; i++)
        {
            if (!string.IsNullOrEmpty(lGo[i].GetComponent<CityBuilderButtonHead>().idTool))
            {
                lGo[i].transform.FindChild("selected").gameObject.SetActive(false);
                break;
            }
        }
        lGo.Clear();

        transform.FindChild("selected").gameObject.SetActive(true);
        interfacehero.equippedTool.GetComponent<CityBuilderButtonHead>().idTool = idTool;
        interfacehero.UpdatePreviewItemSprite(CityBuilderInterfaceHeros.BodyPart.Tool, idTool);
        hero.ChangeTool(idTool);

        interfacehero.LoadHetSetPreview(hero.Name);
        interfacehero.CheckFullSetEquipped(hero, true);
    }

    /// <summary>
    /// Equips every piece of set setID, and an empty id does nothing. Pieces are handled in head,
    /// chest, tool order, and each one runs its own set preview and full-set check.
    /// </summary>
    public void ClickButtonSet(string setID)
    {
        if (!string.IsNullOrEmpty(setID))
        {
            // The set is looked up by Id in HeroAccessories. Each body part takes the first
            // accessory id that contains "hat", "chest" or "tool".
            HeroAccessories.Set set = CityBuilderProfileManager.HeroAccessories.SetsList.Find(x => x.Id == setID);
            
            string headId = set.SetAccessories.Find(x => x.Contains("hat"));
            string chestId = set.SetAccessories.Find(x => x.Contains("chest"));
            string toolId = set.SetAccessories.Find(x => x.Contains("tool"));

            // An owned item whose name contains the id plus "_gold" wins over the plain piece. The
            // button with exactly that id is then found in listButton and clicked as if from a
            // set. Example: for accessory X, owning X_gold equips the X_gold button even if X is
            // also owned.
            if (CityBuilderProfileManager.currentInventory.InventoryItem.Find(x => x.Name.Contains(headId + "_gold")) != null)
            {
                GameObject headButton = interfacehero.listButton.Find(x => x.GetComponent<CityBuilderButtonHead>().idHead == headId + "_gold" );
                headButton.GetComponent<CityBuilderButtonHead>().ClickButtonHeadFromSet();
            }
            else if (CityBuilderProfileManager.currentInventory.InventoryItem.Find(x => x.Name.Contains(headId)) != null)
            {
                GameObject headButton = interfacehero.listButton.Find(x => x.GetComponent<CityBuilderButtonHead>().idHead == headId);
                headButton.GetComponent<CityBuilderButtonHead>().ClickButtonHeadFromSet();
            }
            else
            {
                // Neither variant is owned, so this button's own ClickButtonHead runs. When this
                // button's idHead is empty, that takes the revert path and restores the hero's
                // default head.
                Debug.Log(headId + " !NOT! FOUND IN " + hero.Name + " INVENTORY");
                ClickButtonHead();
            }


            // The chest follows the same order: gold variant, then plain piece, then this button's
            // ClickButtonChest.
            if (CityBuilderProfileManager.currentInventory.InventoryItem.Find(x => x.Name.Contains(chestId + "_gold")) != null)
            {
                GameObject chestButton = interfacehero.listButton.Find(x => x.GetComponent<CityBuilderButtonHead>().idChest == chestId + "_gold");
                chestButton.GetComponent<CityBuilderButtonHead>().ClickButtonChestFromSet();
            }
            else if (CityBuilderProfileManager.currentInventory.InventoryItem.Find(x => x.Name.Contains(chestId)) != null)
            {
                GameObject chestButton = interfacehero.listButton.Find(x => x.GetComponent<CityBuilderButtonHead>().idChest == chestId);
                chestButton.GetComponent<CityBuilderButtonHead>().ClickButtonChestFromSet();
            }
            else
            {
                Debug.Log(chestId + " !NOT! FOUND IN " + hero.Name + " INVENTORY");
                ClickButtonChest();
            }
            

            // The tool follows the same order: gold variant, then plain piece, then this button's
            // ClickButtonTool.
            if (CityBuilderProfileManager.currentInventory.InventoryItem.Find(x => x.Name.Contains(toolId + "_gold")) != null)
            {
                GameObject toolButton = interfacehero.listButton.Find(x => x.GetComponent<CityBuilderButtonHead>().idTool == toolId + "_gold");
                toolButton.GetComponent<CityBuilderButtonHead>().ClickButtonToolFromSet();
            }
            else if (CityBuilderProfileManager.currentInventory.InventoryItem.Find(x => x.Name.Contains(toolId)) != null)
            {
                GameObject toolButton = interfacehero.listButton.Find(x => x.GetComponent<CityBuilderButtonHead>().idTool == toolId);
                toolButton.GetComponent<CityBuilderButtonHead>().ClickButtonToolFromSet();
            }
            else
            {
                Debug.Log(toolId + " !NOT! FOUND IN " + hero.Name + " INVENTORY");
                ClickButtonTool();
            }
        }
    }
}
