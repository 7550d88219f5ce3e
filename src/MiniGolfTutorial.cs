/*
 * A tutorial step bound to the track whose loader index equals index, with access to the game
 * manager.
 */
using UnityEngine;

public class MiniGolfTutorial : Tutorial {
    public int index;

    public MiniGolfManager mGM;

    protected override void OnEnable()
    {
        base.OnEnable();
    }
}
