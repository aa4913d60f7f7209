/*
 * Groups settings for one extended animation: kind, duration, target color or position, damping,
 * distance, and step and end callbacks.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine
{
	public struct AnimationExtendedProperties
	{
		public string type;
		public float time;
		public Color color;
		public Vector3 position;
		public bool damp;
		public float distance;
		public UnityAction OnAnimationEnd;
		public UnityAction OnAnimationStep;
	}
}
