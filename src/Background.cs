/*
 * Declares Background as a ColorPanel with no members of its own.
 */
using UnityEngine;

public class Background : ColorPanel {

}
