/*
 * Toggles a single target object between an "on" and an "off" effect each time the player touches
 * the switch. PlayerCollision calls SwitchButton on contact, which runs RunOnEffect or
 * RunOffEffect according to stateON and then flips it. The effect depends on the target's tag: a
 * "SuperEnemy" is transformed or reverted, an "enemy" has its Navigation speed restored or zeroed,
 * and a "SuperCoin" is created or deleted. Once the target is destroyed, FixedUpdate shuts the
 * switch off.
 */
#region

using UnityEngine;

#endregion

public class Interrupter : MonoBehaviour
{
    public bool stateON = false;
    public GameObject effect;
    public GameObject FXSuperEnemy;
    public string textureOn = "switch_on.png";
    public string textureOff = "switch.png";


    /// <summary>
    /// Runs 0.6 s after RunOffEffect through Invoke by name, so renaming it breaks the delayed
    /// revert; an enemy still holding tokens (jeton &gt; 0) gets the coin material, any other gets
    /// its base texture reloaded from Resources.
    /// </summary>
    void ChangeTexture()
    {
        EnemyInfo enemyInfo = effect.GetComponent<EnemyInfo>();

        if (enemyInfo.jeton > 0)
        {
            enemyInfo.toSwitch.material = enemyInfo.coinEnemy;
        }
        else
        {
            enemyInfo.normalEnnemy.mainTexture =
                Resources.Load<Texture>("Runner/Textures/" + enemyInfo.textureBase);

            enemyInfo.toSwitch.material = enemyInfo.normalEnnemy;
        }
    }

    public void RunOnEffect()
    {
        if (effect.tag == "SuperEnemy")
        {
            //Run FX
            Instantiate(FXSuperEnemy, effect.transform.position, Quaternion.identity);

            // PlayerCollision reads this flag: a dash without the boxing glove kills an
            // untransformed enemy but hurts the player when it touches a transformed one.
            effect.GetComponent<EnemyInfo>().currentTransformation = true;

            //Change texture
            effect.GetComponent<EnemyInfo>().blindeEnnemy.mainTexture =
                Resources.Load("Runner/Textures/" + effect.GetComponent<EnemyInfo>().textureSuper) as Texture;
            effect.GetComponent<EnemyInfo>().toSwitch.material = effect.GetComponent<EnemyInfo>().blindeEnnemy;
        }

        if (effect.tag == "enemy")
        {
            // saveSpeed holds the speed Navigation had at Start, so this undoes the zero set by
            // RunOffEffect.
            effect.GetComponent<Navigation>().speed = effect.GetComponent<Navigation>().saveSpeed;
        }
        if (effect.tag == "SuperCoin")
        {
            effect.GetComponent<SuperCoin>().CreateSuper();
        }
    }

    public void RunOffEffect()
    {
        if (effect.tag == "SuperEnemy")
        {
            effect.GetComponent<EnemyInfo>().currentTransformation = false;

            Invoke("ChangeTexture", 0.6f);

            Instantiate(FXSuperEnemy, effect.transform.position, Quaternion.identity);
        }

        if (effect.tag == "enemy")
        {
            effect.GetComponent<Navigation>().speed = 0;
        }
        if (effect.tag == "SuperCoin")
        {
            effect.GetComponent<SuperCoin>().deleteSuper();
        }
    }

    public void SwitchButton()
    {
        if (!stateON)
        {
            GetComponent<BoxCollider>().enabled = false;
            transform.GetChild(0).GetComponent<Animator>().Play("switch_on");

            RunOnEffect(); // Run Activate
        }

        else if (stateON)
        {
            transform.GetChild(0).GetComponent<Animator>().Play("switch_on");
            RunOffEffect(); // Run Off
        }

        // Flipped after the effect runs, so the next contact triggers the opposite effect.
        stateON = !stateON;
    }


    // Use this for initialization
    void Start()
    {
        if (stateON)
        {
        }

        if (!stateON)
        {
        }
    }


    void FixedUpdate()
    {
        // A destroyed target compares equal to null in Unity, so the switch disables its collider
        // and this component and stops checking.
        if (effect == null)
        {
            GetComponent<BoxCollider>().enabled = false;
            enabled = false;
        }
    }
}
