/*
 * Walks a scene hierarchy of runner courses under Go, turns it into an XMLStructure.Runner object
 * graph and writes that graph as XML under Assets/Resources/Runner/XML. Start triggers Export
 * once, and only when Go is assigned. Export builds one level per child of Go, fills six rewards
 * from components, cuts the track into 20-unit sections, then files every border, target, prop,
 * ground block, coin, enemy, button, life and spike into the section its world X position falls
 * in. Containers are recognised by substrings of their names, and most prefab names are cut from
 * fixed-length prefixes of object names.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System;
using System.Xml.Serialization;
using static XMLStructure;

/// <summary>
/// The export runs from Start, so it happens as soon as a scene holding this component plays;
/// Export is private and only Start calls it.
/// </summary>
public class ExportRunner : MonoBehaviour
{
    /// <summary>
    /// Root whose direct children are the courses; it must also carry RunnerXMLWorldCap whenever a
    /// course's level code is 01, 02 or 03, because the reward minimums are read from it.
    /// </summary>
    public GameObject Go;
    string current_course;

    /// <summary>
    /// File name handed to XMLManager.SaveXml; being public, it can be changed in the Inspector
    /// before play so each export can target a different name.
    /// </summary>
    public string mname = "exportTrack";

    // Use this for initialization
    void Start()
    {

        // Without Go there is nothing to walk, so the export is skipped and nothing is written.
        if (Go != null)
        {
            Debug.Log("test");
            Export();
        }

    }

    /// <summary>
    /// Builds the whole Runner graph in memory and saves only at the very end, so an exception on
    /// any malformed object (a name too short for its Substring, a missing component or child, or a
    /// position outside the sections) stops the export before anything is written.
    /// </summary>
    void Export()
    {
        XMLStructure.Runner myRunner = new XMLStructure.Runner();
        // Level
        for (int courses = 0; courses < Go.transform.childCount; courses++)
        {

            Transform course = Go.transform.GetChild(courses);
            XMLStructure.Runner.level myLevel = new XMLStructure.Runner.level();
            myLevel.Id = course.name;
            // Level code and index come from fixed character positions of the course name, so the
            // name needs at least 10 characters; for a name like Level_01_2, Substring(6, 2) gives
            // 01 and Substring(9, 1) gives 2.
            myLevel.Level = course.name.Substring(6, 2);
            myLevel.Index = course.name.Substring(9, 1);
            // EndPosition, the track length along world X, comes from the course's
            // RunnerXMLWinScren and decides how many sections are created below.
            myLevel.EndPosition = Go.transform.GetChild(courses).GetComponent<RunnerXMLWinScren>().EndPosition;

            current_course = myLevel.Level;

            // Exactly six rewards are written per level, so rank and the chosen world array must
            // each hold at least six entries.
            for (int reward = 0; reward < 6; reward++)
            {
                XMLStructure.Runner.reward myReward = new XMLStructure.Runner.reward();
                // The level code picks which world array on Go supplies the minimum coin count;
                // any code other than 01, 02 or 03 leaves minCoin at its default value.
                if (myLevel.Level == "01")
                {
                    myReward.minCoin = Go.GetComponent<RunnerXMLWorldCap>().world1[reward];
                }
                if (myLevel.Level == "02")
                {
                    myReward.minCoin =  Go.GetComponent<RunnerXMLWorldCap>().world2[reward];
                }
                if (myLevel.Level == "03")
                {
                    myReward.minCoin =  Go.GetComponent<RunnerXMLWorldCap>().world3[reward];
                }

                // The reward value is read per course, whereas minCoin is shared by every course
                // with the same level code.
                myReward.value = Go.transform.GetChild(courses).GetComponent<RunnerXMLWinScren>().rank[reward];
                myLevel.Rewards.Add(myReward);
            }

            // One section per 20 units of EndPosition, plus one: EndPosition 95 gives (int)4.75 +
            // 1 = 5 sections, and EndPosition 100 gives 6.
            for (int section = (int)(myLevel.EndPosition / 20f) + 1, i = 0; i < section; i++)
            {

                XMLStructure.Runner.Section mySection = new XMLStructure.Runner.Section();
                mySection.Id = i.ToString();
                // Section i starts at X = i * 20, which matches the index later computed as
                // (int)PosX / 20 when objects are filed.
                mySection.PosX = i * 20;

                myLevel.ListOfSection.Add(mySection);

            }

            // Draw Borders
            for (int children = 0; children < course.transform.childCount; children++)
            {

                // Each direct child of a course is a container whose name decides how its own
                // children are exported; a container matching none of the name checks is ignored.
                Transform child = course.GetChild(children);
                Debug.Log(child.name);
                // Borders, targets, props and tutorials are tested with separate ifs, so the same
                // container name is still checked against the else-if chain that starts at
                // Ground_Main.
                if (child.name.Contains("Ground_Borders"))
                {

                    for (int borders = 0; borders < child.transform.childCount; borders++)
                    {
                        // Borders store X and X scale only, and their prefab is the first six
                        // characters of the object name.
                        XMLStructure.Runner.border myBorder = new XMLStructure.Runner.border();
                        Debug.Log(child.GetChild(borders).name);
                        // SUB TAG 
                        myBorder.Id = child.GetChild(borders).name;

                        // SUB TAG 
                        myBorder.PosX = child.GetChild(borders).position.x;

                        // SUB TAG 
                        myBorder.ScaleX = child.GetChild(borders).localScale.x;

                        // SUB TAG 
                        myBorder.Prefab = child.GetChild(borders).name.Substring(0, 6);


                        // The cast binds to PosX before dividing, so X 47.8 becomes 47 / 20 = 2,
                        // section 2 covering 40 up to 60; an X past the last section, or at or
                        // below -20, gives an index outside ListOfSection and the export stops.
                        myLevel.ListOfSection[(int)myBorder.PosX / 20].ListOfBorder.Add(myBorder);
                    }

                }


                // Draw Targets
                if (child.name.Contains("Targets"))
                {

                    for (int targets = 0; targets < child.transform.childCount; targets++)
                    {

                        // Targets store both X and Y and, like borders, a six-character prefab
                        // prefix.
                        XMLStructure.Runner.target myTarget = new XMLStructure.Runner.target();
                        Debug.Log(child.GetChild(targets).name);
                        // SUB TAG 
                        myTarget.Id = child.GetChild(targets).name;

                        // SUB TAG 
                        myTarget.PosX = child.GetChild(targets).position.x;

                        // SUB TAG 
                        myTarget.PosY = child.GetChild(targets).position.y;

                        // SUB TAG 
                        myTarget.Prefab = child.GetChild(targets).name.Substring(0, 6);


                        myLevel.ListOfSection[(int)myTarget.PosX / 20].ListOfTarget.Add(myTarget);
                    }
                }

                // Draw Props
                if (child.name.Contains("Props"))
                {

                    // Props keep their full object name as Prefab, unlike borders and targets, and
                    // record only X.
                    for (int props = 0; props < child.transform.childCount; props++)
                    {

                        XMLStructure.Runner.props myProps = new XMLStructure.Runner.props();
                        Debug.Log(child.GetChild(props).name);
                        // SUB TAG 
                        myProps.Id = child.GetChild(props).name;

                        // SUB TAG 
                        myProps.PosX = child.GetChild(props).position.x;

                        // SUB TAG 
                        myProps.Prefab = child.GetChild(props).name;


                        myLevel.ListOfSection[(int)myProps.PosX / 20].ListOfProps.Add(myProps);
                    }
                }

                // Draw Tuto
                if (child.name.Contains("Tuto"))
                {

                    // Tutorial markers are stored the same way as props: full name as Prefab and X
                    // only.
                    for (int tutos = 0; tutos < child.transform.childCount; tutos++)
                    {

                        XMLStructure.Runner.Tuto myTuto = new XMLStructure.Runner.Tuto();
                        Debug.Log(child.GetChild(tutos).name);
                        // SUB TAG 
                        myTuto.Id = child.GetChild(tutos).name;

                        // SUB TAG 
                        myTuto.PosX = child.GetChild(tutos).position.x;

                        // SUB TAG 
                        myTuto.Prefab = child.GetChild(tutos).name;


                        myLevel.ListOfSection[(int)myTuto.PosX / 20].ListOfTuto.Add(myTuto);
                    }
                }

                // The else-if order below matters because matching uses Contains: SuperCoins and
                // Buttons_Coins come before Coins, Buttons_Enemies_Move before Buttons_Enemies and
                // Enemies_Move, Enemies_Move before Enemies, and Coins_Move before Coins, so the
                // more specific container wins.
                if (child.name.Contains("Ground_Main"))
                {

                    //block
                    for (int blocks = 0; blocks < child.transform.childCount; blocks++)
                    {

                        // Each ground block needs a BoxCollider; its collider width and its X
                        // scale are both stored, and every block gets the fixed prefab name
                        // Ground.
                        XMLStructure.Runner.block myBlock = new XMLStructure.Runner.block();
                        Debug.Log(child.GetChild(blocks).name);
                        // SUB TAG 
                        myBlock.Id = child.GetChild(blocks).name;

                        // SUB TAG 
                        myBlock.PosX = child.GetChild(blocks).position.x;

                        // SUB TAG 
                        myBlock.PosY = child.GetChild(blocks).position.y;

                        // SUB TAG 
                        myBlock.ColliderX = child.GetChild(blocks).GetComponent<BoxCollider>().size.x;

                        // SUB TAG 
                        myBlock.ScaleX = child.GetChild(blocks).localScale.x;

                        // SUB TAG 
                        myBlock.Prefab = "Ground";


                        myLevel.ListOfSection[(int)myBlock.PosX / 20].ListOfBlock.Add(myBlock);
                    }
                }
                else if (child.name.Contains("SuperCoins"))
                {

                    for (int superCoins = 0; superCoins < child.transform.childCount; superCoins++)
                    {

                        // Each super coin needs a SuperCoin component for its value and a name of
                        // at least nine characters for its prefab prefix.
                        XMLStructure.Runner.superCoin mySuperCoin = new XMLStructure.Runner.superCoin();
                        // This logs the course name, once per super coin, not the super coin's own
                        // name.
                        Debug.Log(child.parent.name);
                        // superCoin
                        mySuperCoin.Id = child.GetChild(superCoins).name;

                        // superCoin
                        mySuperCoin.Prefab = child.GetChild(superCoins).name.Substring(0, 9);

                        // superCoin
                        mySuperCoin.PosX = child.GetChild(superCoins).position.x;

                        // superCoin
                        mySuperCoin.PosY = child.GetChild(superCoins).position.y;

                        // superCoin
                        mySuperCoin.Value = child.GetChild(superCoins).GetComponent<SuperCoin>().valueSuperCoin;

                        //end superCoin

                        myLevel.ListOfSection[(int)mySuperCoin.PosX / 20].ListOfSuperCoin.Add(mySuperCoin);
                    }
                }



                else if (child.name.Contains("Buttons_Coins"))
                {

                    // Each child is a group holding a child named button and a child named
                    // superCoin; the group itself supplies the Id, a 12-character prefab prefix
                    // and the position used for sectioning.
                    for (int buttonCoins = 0; buttonCoins < child.transform.childCount; buttonCoins++)
                    {
                        XMLStructure.Runner.buttonCoin myButtonCoin = new XMLStructure.Runner.buttonCoin();
                        Debug.Log(child.GetChild(buttonCoins).name);
                        // Coin
                        myButtonCoin.Id = child.GetChild(buttonCoins).name;

                        // Coin
                        myButtonCoin.Prefab = child.GetChild(buttonCoins).name.Substring(0, 12);

                        // Coin
                        myButtonCoin.PosX = child.GetChild(buttonCoins).position.x;

                        // Coin
                        myButtonCoin.PosY = child.GetChild(buttonCoins).position.y;

                        //Button
                        GameObject button = child.GetChild(buttonCoins).FindChild("button").gameObject;
                        // The button's Interrupter supplies its stateON value and the name of its
                        // effect object; the same button block is repeated in both button-enemy
                        // branches below.
                        XMLStructure.Runner.button myButton = new XMLStructure.Runner.button();

                        myButton.Id = button.name;
                        myButton.PosX = button.transform.position.x;
                        myButton.PosY = button.transform.position.y;
                        myButton.Prefab = button.name.Substring(0, 6);
                        myButton.State = button.GetComponent<Interrupter>().stateON;
                        myButton.effect = button.GetComponent<Interrupter>().effect.name;

                        //end Button

                        myButtonCoin.Button = myButton;

                        //SuperCoinbegin 
                        GameObject superCoin = child.GetChild(buttonCoins).FindChild("superCoin").gameObject;

                        // The super coin nested under the group is exported with its own position
                        // and value and stays attached to the group rather than going into a
                        // section's super coin list.
                        XMLStructure.Runner.superCoin mySuperCoin = new XMLStructure.Runner.superCoin();

                        mySuperCoin.Id = superCoin.name;
                        mySuperCoin.PosX = superCoin.transform.position.x;
                        mySuperCoin.PosY = superCoin.transform.position.y;
                        mySuperCoin.Prefab = superCoin.name.Substring(0, 9);
                        mySuperCoin.Value = superCoin.GetComponent<SuperCoin>().valueSuperCoin;

                        //List of Coins0 in this superCoin

                        for (int cpt = 0; cpt < superCoin.transform.childCount; cpt++)
                        {
                            // Only children whose name contains lowercase coin are taken, since
                            // string.Contains is case-sensitive; other children of the super coin
                            // are skipped.
                            if (superCoin.transform.GetChild(cpt).name.Contains("coin"))
                            {
                                XMLStructure.Runner.coin myCoin = new XMLStructure.Runner.coin();
                                myCoin.Id = superCoin.transform.GetChild(cpt).name;
                                myCoin.PosX = superCoin.transform.GetChild(cpt).position.x;
                                myCoin.PosY = superCoin.transform.GetChild(cpt).position.y;
                                myCoin.Prefab = superCoin.transform.GetChild(cpt).name.Substring(0, 4);

                                // Nested coins keep a four-character prefab prefix, the same as
                                // loose coins.
                                mySuperCoin.ListOfCoins.Add(myCoin);
                            }
                        }

                        //end superCoin

                        myButtonCoin.SuperCoin = mySuperCoin;

                        // The whole group, with its button and super coin, is filed by the group's
                        // X, so its nested parts may lie in another section's range.
                        myLevel.ListOfSection[(int)myButtonCoin.PosX / 20].ListOfButtonCoin.Add(myButtonCoin);
                    }
                }
                else if (child.name.Contains("Buttons_Enemies_Move"))
                {

                    for (int buttonEnemy = 0; buttonEnemy < child.transform.childCount; buttonEnemy++)
                    {
                        // Each child groups a button with an Enemy_Move object that holds an Enemy
                        // and a waypoint container; the group's name gives a 17-character prefab
                        // prefix.
                        XMLStructure.Runner.buttonMoveEnemy myButtonMoveEnemy = new XMLStructure.Runner.buttonMoveEnemy();
                        // superEnemy
                        myButtonMoveEnemy.Id = child.GetChild(buttonEnemy).name;

                        // superEnemy
                        myButtonMoveEnemy.PosX = child.GetChild(buttonEnemy).position.x;

                        // superEnemy
                        myButtonMoveEnemy.PosY = child.GetChild(buttonEnemy).position.y;

                        // superEnemy
                        myButtonMoveEnemy.Prefab = child.GetChild(buttonEnemy).name.Substring(0, 17);

                        //Button
                        GameObject button = child.GetChild(buttonEnemy).FindChild("button").gameObject;
                        XMLStructure.Runner.button myButton = new XMLStructure.Runner.button();

                        myButton.Id = button.name;
                        myButton.PosX = button.transform.position.x;
                        myButton.PosY = button.transform.position.y;
                        myButton.Prefab = button.name.Substring(0, 6);
                        myButton.State = button.GetComponent<Interrupter>().stateON;
                        myButton.effect = button.GetComponent<Interrupter>().effect.name;
                        //end Button

                        myButtonMoveEnemy.Button = myButton;

                        //EnemyMove
                        GameObject enemyMove = child.GetChild(buttonEnemy).FindChild("Enemy_Move").gameObject;

                        // Position comes from the Enemy child rather than from Enemy_Move, while
                        // Id and the 10-character prefab prefix come from Enemy_Move itself.
                        XMLStructure.Runner.moveEnemy myMoveEnemy = new XMLStructure.Runner.moveEnemy();
                        Debug.Log(child.GetChild(buttonEnemy).name);

                        // Enemy
                        myMoveEnemy.Id = enemyMove.name;
                        // Enemy
                        myMoveEnemy.Prefab = enemyMove.name.Substring(0, 10);

                        // Enemy
                        myMoveEnemy.PosX = enemyMove.transform.FindChild("Enemy").position.x;

                        // Enemy
                        myMoveEnemy.PosY = enemyMove.transform.FindChild("Enemy").position.y;

                        // Enemy
                        myMoveEnemy.timeStayWp = enemyMove.transform.FindChild("Enemy").GetComponent<EnemyBehaviour>().timeStayWP;

                        // Enemy
                        myMoveEnemy.typeOfEnemy = enemyMove.transform.FindChild("Enemy").GetComponent<EnemyInfo>().superEnemy;

                        // The Enemy child must carry EnemyBehaviour, EnemyInfo and Navigation,
                        // because wait time, type, transformation, speed and jeton are read from
                        // those three.
                        myMoveEnemy.currentTransformation = enemyMove.transform.FindChild("Enemy").GetComponent<EnemyInfo>().currentTransformation;


                        // Enemy
                        myMoveEnemy.speed = enemyMove.transform.FindChild("Enemy").GetComponent<Navigation>().speed;

                        // Enemy
                        myMoveEnemy.jetonValue = enemyMove.transform.FindChild("Enemy").GetComponent<EnemyInfo>().jeton;


                        // Waypoints 
                        GameObject waypoints = enemyMove.transform.FindChild("waypoint").gameObject;

                        // Enemy 
                        for (int cpt = 0; cpt < waypoints.transform.childCount; cpt++)
                        {
                            // Waypoints are added in sibling order, so the child order under
                            // waypoint is the order written to the XML.
                            XMLStructure.Runner.waypoint myWp = new XMLStructure.Runner.waypoint();
                            // Enemy Elm 
                            myWp.Id = waypoints.transform.GetChild(cpt).name;

                            // Enemy Elm
                            myWp.PosX = waypoints.transform.GetChild(cpt).position.x;

                            // Enemy Elm
                            myWp.PosY = waypoints.transform.GetChild(cpt).position.y;

                            // Enemy Elm
                            myMoveEnemy.ListOfWaypoint.Add(myWp);
                        }

                        myButtonMoveEnemy.MoveEnemy = myMoveEnemy;

                        // Filed by the group's X, like the button coin groups.
                        myLevel.ListOfSection[(int)myButtonMoveEnemy.PosX / 20].ListOfButtonMoveEnemy.Add(myButtonMoveEnemy);
                    }
                }
                else if (child.name.Contains("Buttons_Enemies"))
                {

                    for (int buttonEnemies = 0; buttonEnemies < child.transform.childCount; buttonEnemies++)
                    {
                        // Same layout as the moving-enemy group, but its Enemy child stays in
                        // place and has no waypoints; the group name still needs 17 characters.
                        XMLStructure.Runner.buttonSuperEnemy myButtonSuperEnemy = new XMLStructure.Runner.buttonSuperEnemy();
                        // SuperEnemy
                        myButtonSuperEnemy.Id = child.GetChild(buttonEnemies).name;

                        // SuperEnemy
                        myButtonSuperEnemy.PosX = child.GetChild(buttonEnemies).position.x;

                        // SuperEnemy
                        myButtonSuperEnemy.PosY = child.GetChild(buttonEnemies).position.y;

                        // SuperEnemy
                        myButtonSuperEnemy.Prefab = child.GetChild(buttonEnemies).name.Substring(0, 17);

                        //Button
                        GameObject button = child.GetChild(buttonEnemies).FindChild("button").gameObject;
                        XMLStructure.Runner.button myButton = new XMLStructure.Runner.button();

                        myButton.Id = button.name;
                        myButton.PosX = button.transform.position.x;
                        myButton.PosY = button.transform.position.y;
                        myButton.Prefab = button.name.Substring(0, 6);
                        myButton.State = button.GetComponent<Interrupter>().stateON;
                        myButton.effect = button.GetComponent<Interrupter>().effect.name;

                        //end Button

                        myButtonSuperEnemy.Button = myButton;

                        Debug.Log(myLevel.Id);

                        GameObject enemy = child.GetChild(buttonEnemies).FindChild("Enemy").gameObject;

                        // The enemy's EnemyInfo supplies type, transformation and jeton, and its
                        // name needs at least five characters for the prefab prefix.
                        XMLStructure.Runner.enemy myEnemy = new XMLStructure.Runner.enemy();
                        // Enemy
                        myEnemy.Id = enemy.name;

                        // Enemy
                        myEnemy.PosX = enemy.transform.position.x;

                        // Enemy
                        myEnemy.PosY = enemy.transform.position.y;

                        // Enemy
                        myEnemy.typeOfEnemy = enemy.GetComponent<EnemyInfo>().superEnemy;

                        myEnemy.currentTransformation = enemy.GetComponent<EnemyInfo>().currentTransformation;


                        // Enemy
                        myEnemy.jetonValue = enemy.GetComponent<EnemyInfo>().jeton;

                        // Enemy
                        myEnemy.Prefab = enemy.name.Substring(0, 5);

                        myButtonSuperEnemy.SuperEnemy = myEnemy;

                        // Filed by the group's X, not the enemy's.
                        myLevel.ListOfSection[(int)myButtonSuperEnemy.PosX / 20].ListOfButtonSuperEnemy.Add(myButtonSuperEnemy);
                    }


                }
                else if (child.name.Contains("Enemies_Move"))
                {

                    for (int enemiesMove = 0; enemiesMove < child.transform.childCount; enemiesMove++)
                    {
                        // Each child here is itself the moving enemy root: its own position is
                        // exported, its Enemy child supplies wait time, type, speed and jeton, and
                        // Prefab is fixed to Enemy_Move.
                        XMLStructure.Runner.moveEnemy myMoveEnemy = new XMLStructure.Runner.moveEnemy();
                        Debug.Log(child.GetChild(enemiesMove).name + child.parent.name);
                        // Enemy
                        myMoveEnemy.Id = child.GetChild(enemiesMove).name;
                        // Enemy
                        myMoveEnemy.Prefab = "Enemy_Move";

                        // Enemy
                        myMoveEnemy.PosX = child.GetChild(enemiesMove).position.x;

                        // Enemy
                        myMoveEnemy.PosY = child.GetChild(enemiesMove).position.y;

                        // Enemy
                        myMoveEnemy.timeStayWp = child.GetChild(enemiesMove).FindChild("Enemy").GetComponent<EnemyBehaviour>().timeStayWP;

                        // Enemy
                        myMoveEnemy.typeOfEnemy = child.GetChild(enemiesMove).FindChild("Enemy").GetComponent<EnemyInfo>().superEnemy;


                        // Enemy
                        myMoveEnemy.speed = child.GetChild(enemiesMove).FindChild("Enemy").GetComponent<Navigation>().speed;

                        // Enemy
                        myMoveEnemy.jetonValue = child.GetChild(enemiesMove).FindChild("Enemy").GetComponent<EnemyInfo>().jeton;


                        // Waypoints 
                        GameObject waypoints = child.GetChild(enemiesMove).FindChild("waypoint").gameObject;

                        // Enemy 
                        for (int cpt = 0; cpt < waypoints.transform.childCount; cpt++)
                        {
                            XMLStructure.Runner.waypoint myWp = new XMLStructure.Runner.waypoint();
                            // Enemy Elm 
                            myWp.Id = waypoints.transform.GetChild(cpt).name;

                            // Enemy Elm
                            myWp.PosX = waypoints.transform.GetChild(cpt).position.x;

                            // Enemy Elm
                            myWp.PosY = waypoints.transform.GetChild(cpt).position.y;

                            // Enemy Elm
                            myWp.Prefab = "waypoint";
                            // These waypoints carry the fixed prefab name waypoint and are added
                            // in sibling order.
                            myMoveEnemy.ListOfWaypoint.Add(myWp);
                        }
                        myLevel.ListOfSection[(int)myMoveEnemy.PosX / 20].ListOfMoveEnemy.Add(myMoveEnemy);

                    }
                }
                else if (child.name.Contains("Enemies"))
                {

                    for (int enemies = 0; enemies < child.transform.childCount; enemies++)
                    {
                        // Plain enemies carry EnemyInfo on the object itself and all get the fixed
                        // prefab name Enemy.
                        XMLStructure.Runner.enemy myEnemy = new XMLStructure.Runner.enemy();
                        Debug.Log(child.GetChild(enemies).name);
                        // Enemy
                        myEnemy.Id = child.GetChild(enemies).name;

                        // Enemy
                        myEnemy.PosX = child.GetChild(enemies).position.x;

                        // Enemy
                        myEnemy.PosY = child.GetChild(enemies).position.y;

                        // Enemy
                        myEnemy.typeOfEnemy = child.GetChild(enemies).GetComponent<EnemyInfo>().superEnemy;


                        // Enemy
                        myEnemy.jetonValue = child.GetChild(enemies).GetComponent<EnemyInfo>().jeton;

                        // Enemy
                        myEnemy.Prefab = "Enemy";

                        myLevel.ListOfSection[(int)myEnemy.PosX / 20].ListOfEnemys.Add(myEnemy);
                    }
                }
                else if (child.name.Contains("Coins_Move"))
                {

                    for (int coinsmove = 0; coinsmove < child.transform.childCount; coinsmove++)
                    {
                        // A moving coin is exported from its root, with Prefab fixed to Coin_Move.
                        XMLStructure.Runner.moveCoin myMoveCoin = new XMLStructure.Runner.moveCoin();
                        Debug.Log(child.GetChild(coinsmove).name);
                        // Coin
                        myMoveCoin.Id = child.GetChild(coinsmove).name;

                        // Coin
                        myMoveCoin.Prefab = "Coin_Move";
                        // Coin
                        myMoveCoin.PosX = child.GetChild(coinsmove).position.x;

                        // Coin
                        myMoveCoin.PosY = child.GetChild(coinsmove).position.y;


                        // The coin child is optional: without it timeStayWp and speed keep their
                        // default values, but the waypoint child below is still required.
                        Transform coin = child.GetChild(coinsmove).FindChild("coin");

                        if (coin != null)
                        {


                            // Coin
                            myMoveCoin.timeStayWp = coin.GetComponent<EnemyBehaviour>().timeStayWP;


                            // Coin
                            myMoveCoin.speed = coin.GetComponent<Navigation>().speed;

                        }
                        // Waypoints 
                        GameObject waypoints = child.GetChild(coinsmove).FindChild("waypoint").gameObject;

                        for (int cpt = 0; cpt < waypoints.transform.childCount; cpt++)
                        {
                            XMLStructure.Runner.waypoint myWp = new XMLStructure.Runner.waypoint();
                            // Waypoint
                            myWp.Id = waypoints.transform.GetChild(cpt).name;

                            // Waypoint
                            myWp.PosX = waypoints.transform.GetChild(cpt).position.x;

                            // Waypoint
                            myWp.PosY = waypoints.transform.GetChild(cpt).position.y;

                            // Waypoint
                            myWp.Prefab = "waypoint";
                            // Waypoints are added in sibling order with the fixed prefab name
                            // waypoint.
                            myMoveCoin.ListOfWaypoint.Add(myWp);
                        }
                        myLevel.ListOfSection[(int)myMoveCoin.PosX / 20].ListOfMoveCoin.Add(myMoveCoin);

                    }
                }
                else if (child.name.Contains("Coins"))
                {

                    for (int coins = 0; coins < child.transform.childCount; coins++)
                    {
                        // Loose coins keep a four-character prefab prefix, so their names must be
                        // at least four characters.
                        XMLStructure.Runner.coin myCoin = new XMLStructure.Runner.coin();
                        Debug.Log(child.GetChild(coins).name);
                        // Coin
                        myCoin.Id = child.GetChild(coins).name;

                        // Coin
                        myCoin.Prefab = child.GetChild(coins).name.Substring(0, 4);

                        // Coin
                        myCoin.PosX = child.GetChild(coins).position.x;

                        // Coin
                        myCoin.PosY = child.GetChild(coins).position.y;


                        myLevel.ListOfSection[(int)myCoin.PosX / 20].ListOfCoins.Add(myCoin);
                    }
                }
                // Ecrire les vies
                else if (child.name.Contains("Lifes"))
                {

                    for (int lifes = 0; lifes < child.transform.childCount; lifes++)
                    {
                        // Lives keep a five-character prefab prefix and store both X and Y.
                        XMLStructure.Runner.life myLife = new XMLStructure.Runner.life();
                        Debug.Log(child.GetChild(lifes).name);
                        // Life
                        myLife.Id = child.GetChild(lifes).name;

                        // Life
                        myLife.Prefab = child.GetChild(lifes).name.Substring(0, 5);

                        // Life
                        myLife.PosX = child.GetChild(lifes).position.x;

                        // Life
                        myLife.PosY = child.GetChild(lifes).position.y;

                        myLevel.ListOfSection[(int)myLife.PosX / 20].ListOfLife.Add(myLife);
                    }
                }
                else if (child.name.Contains("Spikes"))
                {

                    for (int spikes = 0; spikes < child.transform.childCount; spikes++)
                    {
                        // Spikes all get the fixed prefab name Spikes regardless of their object
                        // names.
                        XMLStructure.Runner.pique myPique = new XMLStructure.Runner.pique();
                        Debug.Log(child.GetChild(spikes).name);
                        // Spike
                        myPique.Id = child.GetChild(spikes).name;

                        // Spike
                        myPique.Prefab = "Spikes";

                        // Spike
                        myPique.PosX = child.GetChild(spikes).position.x;

                        // Spike
                        myPique.PosY = child.GetChild(spikes).position.y;

                        myLevel.ListOfSection[(int)myPique.PosX / 20].ListOfPique.Add(myPique);
                    }

                }
            }
            // The level is added only after all its containers are filed, so levels appear in the
            // sibling order of Go's children.
            myRunner.Levels.Add(myLevel);
        }

        // Path.Combine builds Assets/Resources/Runner/XML with the platform's separator; the path
        // is relative, so it resolves against the process's current working directory.
        string filePath = System.IO.Path.Combine("Assets", "Resources");
        filePath = System.IO.Path.Combine(filePath, "Runner");
        filePath = System.IO.Path.Combine(filePath, "XML");

        // mname is passed as the file name beside the folder; how XMLManager joins the two and
        // which extension it adds is decided inside SaveXml.
        XMLManager.SaveXml<XMLStructure.Runner>(filePath, mname, myRunner);
    }

}
