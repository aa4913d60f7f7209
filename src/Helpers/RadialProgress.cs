/*
 * Shows progress as a radial image fill with a number label, easing the fill toward value every
 * frame; Start hides the percent sign when percent is off.
 */
using UnityEngine;
using UnityEngine.UI;

public class RadialProgress : MonoBehaviour 
{
	private float velocity = 0;
	private Image radial;
	private Text number;

	public float value;
	public bool percent = false;

	private void RemovePercent()
	{
		transform.Find("Value").localPosition = Vector3.zero;
		transform.Find("Value").GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
		transform.Find("Percent").GetComponent<Text>().text = string.Empty;
	}

	private void Awake()
	{
		radial = transform.Find("Radial").GetComponent<Image>();
		number = transform.Find("Value").GetComponent<Text>();
	}
	private void Start()
	{
		if(!percent)		RemovePercent();
	}

	private void Update()
	{
		float calculate = value;

		if(!percent)
		{
			// Without percent the ring is all-or-nothing: any positive value targets a full fill.
			calculate = 0;
			if(value > 0)		calculate = 1;
		}

		calculate = Mathf.SmoothDamp(radial.fillAmount, calculate, ref velocity, 0.3f);

		radial.fillAmount = calculate;

		int number_value = Mathf.RoundToInt(value);

		if(percent)
		{
			// The label tracks the eased fill, so a fill of 0.456 shows 46; at 100 the sign is
			// hidden.
			number_value = Mathf.RoundToInt(calculate*100);

			if(number_value == 100)		RemovePercent();
		}

		number.text = number_value.ToString();
	}
}
