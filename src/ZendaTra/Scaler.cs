using UnityEngine;
using UnityEngine.UI;

namespace ZendaTra
{
	/// <summary>
	/// Update also runs in the editor, so panels are rescaled while editing the layout.
	/// </summary>
	[ExecuteInEditMode]
	public class Scaler : MonoBehaviour
	{
		#region Public fields

		/// <summary>
		/// Scaled rect width should be less or equal to maxWidth * parent rect width.
		/// </summary>
		public float maxWidth = 1;

		/// <summary>
		/// Scaled rect height should be less or equal to maxHeight * parent rect height.
		/// </summary>
		public float maxHeight = 1;

		#endregion

		void Update()
		{
			var rect = GetComponent<RectTransform>();

			var parentRect = transform.parent != null
				? transform.parent.GetComponent<RectTransform>()
				: null;

			// find scale x value
			var scaleX = 1.0F;
			var rectWidth = rect.rect.width;
			// Without a parent RectTransform there is nothing to keep within: the scale stays 1.
			var parentRectWidth = parentRect != null ? parentRect.rect.width : 0;
			// A zero-size rect skips the division and keeps scale 1.
			if (rectWidth > 0 && parentRect != null)
			{
				// Only shrinks, never enlarges: parent 400, maxWidth 1, rect 800 gives 0.5.
				scaleX = Mathf.Min(1, parentRectWidth * maxWidth / rectWidth);
			}

			// find scale y value
			var scaleY = 1.0F;
			var rectHeight = rect.rect.height;
			var parentRectHeight =  parentRect != null ? parentRect.rect.height : 0;
			if (rectHeight > 0 && parentRect != null)
			{
				scaleY = Mathf.Min(1, parentRectHeight * maxHeight / rectHeight);
			}

			// use minimal scale value for x and y
			var scale = Mathf.Min(scaleX, scaleY);
			transform.localScale = new Vector3(scale, scale, 1);
		}
	}
}
