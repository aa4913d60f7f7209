/*
 * Pages a content panel sideways in steps of one screen width and dims every indicator dot except
 * the current page's.
 */
using UnityEngine;
using UnityEngine.UI;

public class HorizontalScroll : MonoBehaviour
{
	public Transform points;
	public int index;
	public RectTransform content;

	public void MoveTo(int next, bool animate=true)
	{
		index = next;
		Vector3 position = Vector3.zero;

		position.x -= Utilities.WIDTH * index;

		if (animate)		content.GetComponent<AnimationExtended>().AnimatePosition(position, 0.4f);
		else				content.anchoredPosition = position;

		int i = 0;

		foreach (Transform point in points)
		{
			Image image = point.GetComponent<Image>();
			Color color = Color.white;
			// Dots are matched to pages by child order.
			if (i != next)		color.a = 0.2f;
			image.color = color;
			i++;
		}
	}
	public void Finish()
	{
		// Snaps to the nearest page: the offset is clamped to the content width, so with a width
		// of 800 an offset of 1300 gives 1.625 and page 2.
		float distance = -content.anchoredPosition.x;

		if (distance < 0)	distance = 0;
		if (distance > content.sizeDelta.x)	distance = content.sizeDelta.x;

		float value = distance / Utilities.WIDTH;

		MoveTo(Mathf.RoundToInt(value), true);
	}
}
