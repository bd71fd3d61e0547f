/*
 * Drives a filled Image named HealthBar among this object's children from HpPercent, clamped each
 * frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuiFloatingHealthBar : MonoBehaviour {

	// health bar objects
	protected Image HpImage;

	// health bar attributes
	public float HpPercent = 1.0f; // (0.00f - 1.00f)

	private void Start () {
		// Start looks for a child named HealthBar and takes its Image, which Update then fills
		// every frame.
		HpImage = FindInChildren ("HealthBar").GetComponent<Image>();
	}

	public GameObject FindInChildren(string myName) {
		// GetComponentsInChildren includes this object itself, so its own name can match; the
		// first match is returned, null if none.
		foreach (Transform t in gameObject.GetComponentsInChildren<Transform>()) {
			if (t.gameObject.name.Equals(myName)) {		
				return t.gameObject;
			}
		}	
		return null;
	}

	private void Update () {
		// Lower bound is 0.01, not 0, so the bar never shows fully empty: -0.5 becomes 0.01, 1.3
		// becomes 1.0.
		if (HpPercent < 0.01f) {
			HpPercent = 0.01f;
		} 
		if (HpPercent > 1.0) {
			HpPercent = 1.0f;
		}
		HpImage.fillAmount = HpPercent;
	}

	public static Texture2D CreateTexture(Color myColor) {
		// A 1x1 texture of one colour, repeated when tiled.
		Texture2D tex = new Texture2D (1, 1, TextureFormat.ARGB32, false);  
		tex.wrapMode = TextureWrapMode.Repeat;
		tex.SetPixel (0, 0, myColor);
		tex.Apply();
		return tex;
	}
}
