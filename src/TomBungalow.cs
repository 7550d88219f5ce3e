/// <summary>
/// Special building that starts a new cycle right after each collect or validated upgrade. When its
/// object is named "quest_tower", it also reveals the flag on its mesh once the scaffold is no
/// longer active.
/// </summary>
public class TomBungalow : SpecialManager {

  bool questTowerChecked;

  public TomBungalow()
  {
	 
  }

  protected override void StartCallBack(int id)
  {

    base.StartCallBack(id);
  }


  protected override void ValidUpgradeCallBack(int id)
  {
    base.ValidUpgradeCallBack(id);
    StartCallBack(id);
  }

  protected override void CycleContext()
  {
    base.CycleContext();
  }

  protected override void CollectCallBack(int id)
  {
    base.CollectCallBack(id);
    StartCallBack(id);
  }

  protected override void UsualContext()
  {
    base.UsualContext();
  }
	
  void FixedUpdate()
  {
    // Polled each physics step until done; objects with other names finish at once.
    if (!questTowerChecked)
    {
      if (this.gameObject.name.Equals("quest_tower"))
      {
        if (!transform.FindChild("Scaffold").gameObject.activeInHierarchy)
        {
          transform.FindChild("mesh").FindChild("flag").gameObject.SetActive(true);
          questTowerChecked = true;
        }
      }   
      else
      {
        questTowerChecked = true;
      }   
    }
  }

}
