/*
 * Slides a ScrollRect's content horizontally at a constant speed for a set time, moving one
 * frame's step per Update.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollNavigation : MonoBehaviour
{
    public ScrollRect sR;

    private float totalTime;

    private bool onScroll;

    private float time;

    private float speed;

    public bool OnScroll
    {
        get
        {
            return this.onScroll;
        }
    }

    /// <summary>
    /// Speed is offset divided by duration; for example, 300 units over 0.5 seconds moves 600 units
    /// per second. A new call restarts the movement from the current position.
    /// </summary>
    public void Scroll(float offset, float t)
    {
        this.speed = offset / t;
        this.totalTime = t;
        this.time = 0f;
        this.onScroll = true;
    }

    private void Update()
    {
        if (this.onScroll)
        {
            if (this.time < this.totalTime)
            {
                Vector2 position = this.sR.content.anchoredPosition;
                position.x = position.x + this.speed * Time.deltaTime;
                this.sR.content.anchoredPosition = position;
                this.time += Time.deltaTime;
            }
            else
            {
                this.onScroll = false;
            }
        }
    }
}
