/*
 * The first click on a gift plays its effect and opening animation, collects it through
 * FriendsManager and removes it from the gift list; the object is destroyed once the animation
 * reports it has ended, and later clicks are ignored.
 */
using UnityEngine;

public class GiftBehaviour : MonoBehaviour
{
    public FriendsManager fManager { get; set; }

    public AnimIsEnded aIE;
    private bool onAnimation;
    public void OnMouseUpAsButton()
    {
        if (onAnimation)
        {
            return;
        }
        transform.FindChild("fx").gameObject.SetActive(true);
        transform.FindChild("mesh").FindChild("gift").GetComponent<Animator>().Play("opening");
        fManager.GatherGift();
        fManager.Gift.Remove(gameObject);

        onAnimation = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (onAnimation && aIE.IsEnded)
        {
            Destroy(gameObject);
        }
    }
}
