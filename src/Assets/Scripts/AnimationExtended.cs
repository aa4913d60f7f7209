/*
 * Animates a GameObject's colour or position through a queue of requests, one at a time, with
 * ColorExtended supplying colour versions of Unity's MoveTowards and SmoothDamp. AnimateColor and
 * AnimatePosition build a request, work out its constant-speed distance and pass it to Queue,
 * which appends it or replaces the head. Every frame, Update steps only the head request and
 * counts the shared animating timer down. When the timer goes negative, Update sets the exact
 * target, drops the head, resets the damping velocities and calls the end callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine {
	public struct ColorExtended {
		/// <summary>
		/// Moves each channel on its own by at most maxDelta. The channel with the largest gap sets
		/// how long the whole colour takes to arrive.
		/// </summary>
		public static Color MoveTowards (Color current, Color target, float maxDelta) {
			current.r = Mathf.MoveTowards(current.r, target.r, maxDelta);
			current.g = Mathf.MoveTowards(current.g, target.g, maxDelta);
			current.b = Mathf.MoveTowards(current.b, target.b, maxDelta);
			current.a = Mathf.MoveTowards(current.a, target.a, maxDelta);
			return current;
		}
		public static Color SmoothDamp (Color current, Color target, ref Color currentVelocity, float smoothTime) {
			smoothTime = Mathf.Max(0.0001f, smoothTime);
			float num = 2f / smoothTime;
			float num2 = num * Time.deltaTime;
			float num3 = 1f / (1f + num2 + 0.48f * num2 * num2 + 0.235f * num2 * num2 * num2);
			Color vector = current - target;
			Color vector2 = target;
			// Because vector is current minus target, this gives back the original target.
			target = current - vector;
			Color vector3 = (currentVelocity + num * vector) * Time.deltaTime;
			currentVelocity = (currentVelocity - num * vector3) * num3;
			Color vector4 = target + (vector + vector3) * num3;
			// A positive dot product means the new value has gone past the target.
			if (Dot(vector2 - current, vector4 - vector2) > 0f) {
				vector4 = vector2;
				currentVelocity = (vector4 - vector2) / Time.deltaTime;
			}
			return vector4;
		}
		/// <summary>
		/// Treats colours as four-component vectors; used only for the overshoot test above.
		/// </summary>
		public static float Dot (Color lhs, Color rhs) {
			return lhs.r * rhs.r + lhs.g * rhs.g + lhs.b * rhs.b + lhs.a * rhs.a;
		}
	}
}
namespace UnityEngine {
	public class AnimationExtended : MonoBehaviour {
		/// <summary>
		/// When true, positions are applied to RectTransform.anchoredPosition3D instead of
		/// transform.localPosition.
		/// </summary>
		public bool rect;
		/// <summary>
		/// When true, colours go to the UI Graphic; otherwise they go to the renderer's material.
		/// </summary>
		public bool graphic;
		/// <summary>
		/// Seconds left for the head request, counted down in Update; the request finishes once
		/// this drops below zero.
		/// </summary>
		float animating;
		/// <summary>
		/// Velocities that SmoothDamp carries from frame to frame by ref; they are reset to zero
		/// whenever the head request is removed.
		/// </summary>
		Vector3 dampVector;
		Color dampColor;
		List<AnimationExtendedProperties> queue = new List<AnimationExtendedProperties>();
		public bool Animating () {
			return queue.Count > 0;
		}
		/// <summary>
		/// Only non-damped requests need a distance, because they move at distance/time per second
		/// and so arrive on time. For example, going from (1,1,1,1) to (0,0.5,1,1) gives distance
		/// 1; with time 0.5 the step is 2 per second.
		/// </summary>
		public void AnimateColor (Color color, float time, bool instead = false, bool damp = true, UnityAction OnAnimationEnd = null, UnityAction OnAnimationStep = null) {
			AnimationExtendedProperties properties = new AnimationExtendedProperties();
			properties.type = "color";
			properties.time = time;
			properties.color = color;
			properties.damp = damp;
			if (!damp) {
				// Starting from the target makes the distance zero when there is no Graphic or
				// renderer to read.
				Color pos = color;
				if (graphic && GetComponent<Graphic>() != null) {
					pos = GetComponent<Graphic>().color;
				} else if (!graphic && renderer != null) {
					pos = renderer.material.color;
				}
				// When the request will be appended, the travel starts from the last queued colour
				// target, not from the present colour. When it will replace a colour head, the
				// present colour is used.
				if (!instead || queue.Count < 1 || queue[0].type != properties.type) {
					foreach (AnimationExtendedProperties queued in queue) {
						if (queued.type == properties.type) {
							pos = queued.color;
						}
					}
				}
				properties.distance = Mathf.Max(
					Mathf.Abs(pos.r - color.r),
					Mathf.Abs(pos.g - color.g),
					Mathf.Abs(pos.b - color.b),
					Mathf.Abs(pos.a - color.a)
				);
			}
			properties.OnAnimationEnd = OnAnimationEnd;
			properties.OnAnimationStep = OnAnimationStep;
			Queue(time, instead, properties);
		}
		/// <summary>
		/// Same distance rule as AnimateColor, using Euclidean length. For example, from (0,0,0) to
		/// (3,4,0) gives distance 5; with time 2 the speed is 2.5 units per second.
		/// </summary>
		public void AnimatePosition (Vector3 position, float time, bool instead = false, bool damp = true, UnityAction OnAnimationEnd = null, UnityAction OnAnimationStep = null) {
			AnimationExtendedProperties properties = new AnimationExtendedProperties();
			properties.type = "position";
			properties.time = time;
			properties.position = position;
			properties.damp = damp;
			if (!damp) {
				Vector3 pos;
				if (rect) {
					pos = GetComponent<RectTransform>().anchoredPosition3D;
				} else {
					pos = transform.localPosition;
				}
				if (!instead || queue.Count < 1 || queue[0].type != properties.type) {
					foreach (AnimationExtendedProperties queued in queue) {
						if (queued.type == properties.type) {
							pos = queued.position;
						}
					}
				}
				properties.distance = (pos - position).magnitude;
			}
			properties.OnAnimationEnd = OnAnimationEnd;
			properties.OnAnimationStep = OnAnimationStep;
			Queue(time, instead, properties);
		}
		/// <summary>
		/// When instead is set and the head has the same type, the head is overwritten and its
		/// timer restarts. The damping velocity is kept. Otherwise the request goes to the back of
		/// the queue.
		/// </summary>
		void Queue (float time, bool instead, AnimationExtendedProperties properties) {
			if (queue.Count < 1) {
				animating = time;
			}
			if (instead) {
				if (queue.Count > 0) {
					if (queue[0].type == properties.type) {
						animating = time;
						queue[0] = properties;
					} else {
						queue.Add(properties);
					}
				} else {
					queue.Add(properties);
				}
			} else {
				queue.Add(properties);
			}
		}
		/// <summary>
		/// Removes the finished head and loads the next request's duration into animating.
		/// </summary>
		void Queue () {
			if (queue.Count > 0) {
				queue.RemoveAt(0);
			}
			dampVector = Vector3.zero;
			dampColor = new Color();
			if (queue.Count > 0) {
				animating = queue[0].time;
			}
		}
		/// <summary>
		/// Only clears the list; the timer and the velocities keep their values until the next
		/// request resets them.
		/// </summary>
		public void StopAll () {
			queue = new List<AnimationExtendedProperties>();
		}
		void Update () {
			if (queue.Count > 0) {
				AnimationExtendedProperties current = queue[0];
				float delta = Time.deltaTime;
				// Runs every frame the request is active, including the frame it finishes.
				if (current.OnAnimationStep != null) {
					current.OnAnimationStep();
				}
				switch (current.type) {
				case "color":
					if (graphic) {
						Graphic graph = GetComponent<Graphic>();
						// Without a Graphic the request is dropped and its end callback is never
						// called.
						if (graph == null) {
							Queue();
							break;
						}
						if (current.damp) {
							// Damped colour uses a quarter of the duration as smoothTime, so it is
							// close to the target before the timer runs out and the value is set
							// exactly.
							graph.color = ColorExtended.SmoothDamp(graph.color, current.color, ref dampColor, current.time / 4f);
						} else {
							graph.color = ColorExtended.MoveTowards(graph.color, current.color, current.distance / current.time * delta);
						}
						if (animating < 0f) {
							graph.color = current.color;
						}
					} else {
						if (renderer == null) {
							print(GetComponent<SpriteRenderer>());
							Queue();
							break;
						}
						if (current.damp) {
							renderer.material.color = ColorExtended.SmoothDamp(renderer.material.color, current.color, ref dampColor, current.time/4f);
						} else {
							renderer.material.color = ColorExtended.MoveTowards(renderer.material.color, current.color, current.distance / current.time * delta);

						}
						if (animating < 0f) {
							renderer.material.color = current.color;
						}
					}
					// Queue() has already loaded the next duration here, so the subtraction below
					// also cuts one frame's delta from the next request.
					if (animating < 0f) {
						Queue();
						if (current.OnAnimationEnd != null) {
							current.OnAnimationEnd();
						}
					}
					animating -= delta;
					break;
				case "position":
					if (rect) {
						RectTransform graph = GetComponent<RectTransform>();
						if (graph == null) {
							Queue();
							break;
						}
						if (current.damp) {
							graph.anchoredPosition3D = Vector3.SmoothDamp(graph.anchoredPosition3D, current.position, ref dampVector, current.time / 4f);
						} else {
							graph.anchoredPosition3D = Vector3.MoveTowards(graph.anchoredPosition3D, current.position, current.distance / current.time * delta);
						}
						if (animating < 0f) {
							graph.anchoredPosition3D = current.position;
						}
					} else {
						if (current.damp) {
							transform.localPosition = Vector3.SmoothDamp(transform.localPosition, current.position, ref dampVector, current.time / 4f);
						} else {
							transform.localPosition = Vector3.MoveTowards(transform.localPosition, current.position, current.distance / current.time * delta);
						}
						if (animating < 0f) {
							transform.localPosition = current.position;
						}
					}
					if (animating < 0f) {
						Queue();
						if (current.OnAnimationEnd != null) {
							current.OnAnimationEnd();
						}
					}
					animating -= delta;
					break;
				default:
					// An unknown type is dropped right away.
					Queue();
					break;
				}
			}
		}
	}
}
