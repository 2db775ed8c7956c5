/*
 * Holds display data for one event entry: texture, colour, text and coin reward.
 */
using UnityEngine;

public class UI_Event_Item_Info : MonoBehaviour {
  public Texture texture;
  public Color backGround;
  public string txt;
  public int WinCoins;
}
