/*
 * Adds nothing to TutorialManager; it only gives the runner its own type.
 */
using UnityEngine;

public class RunnerTutorialManager : TutorialManager {
}
