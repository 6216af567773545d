/*
 * Stand-in for TextMeshPro: the stack-count text of a HUD buff icon.
 */
namespace TMPro {
	public class TextMeshProUGUI {
		public bool enabled = true;
		public string text = "";
	}
}
