/*
 * Starts the button's task for its hero, first dropping the hero's pending new task when it has
 * the same category, then clears the task list in the hero interface.
 */
using UnityEngine;
using static XMLStructure;


public class CityBuilderButtonTask : MonoBehaviour {

    public CityBuilderTasks.Settings myTask;
    public CityBuilderHero myHero;
    public CityBuilderInterfaceHeros interfaceHero;
    public string targetBuildingID;
    public Vector3 myPathPos;

    public void StartQuest()
    {
        if (myHero.newtaskB && myHero.newTask.category == myTask.category)
        {
            myHero.newtaskB = false;
            myHero.newTask = null;
        }
        myHero.myTaskManager.StartTask(this);
        interfaceHero.ClearTask(true);
    }
}
