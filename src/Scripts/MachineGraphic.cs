/*
 * Sound and visual helpers for a machine: flipping its sprite, teleporting its parent, toggling
 * smoke, and playing engine, drill and fly sounds on shared audio sources 1, 2 and 3, so each kind
 * replaces only its own sound. Awake caches the Animator that the other methods read.
 */
using UnityEngine;

public class MachineGraphic : MonoBehaviour
{
	public ParticleSystem smoke;

	private Animator animator;

	public void Flip()
	{
		animator.SetBool("Rotate", false);

		// Mirrors by negating the x scale, then moves to -13 times the new scale, so a scale of 1
		// becomes -1 and the target x is 13; the smoke offset is mirrored to stay on the same
		// side.
		transform.localScale = new Vector3(-transform.localScale.x, 1, 1);
		Vector3 position = transform.localPosition;
		position.x = -13 * transform.localScale.x;

		GetComponent<AnimationExtended>().AnimatePosition(position, 0.1f, true, false);

		smoke.transform.localPosition = new Vector3(-smoke.transform.localPosition.x, smoke.transform.localPosition.y, smoke.transform.localPosition.z);
	}

	public void Teleport()
	{
		transform.parent.position = new Vector3(580, 50, -30);

		// Only when level 0 is not yet recorded for this slot does it show the loader and add the
		// level.
		if(!Slot.HasLevel(0))
		{
			Utilities.INTERFACE.Loader("Opening Portal");
			Utilities.INTERFACE.Loader(true);
			Slot.LevelAdd(Environment.ID, Slot.ID, 0, 1);
		}
	}
	public void FinishTeleport()
	{
		// Unjams the machine only when no loader is showing.
		if(!Utilities.INTERFACE.Loader())		transform.parent.GetComponent<Machine>().Jam(false, false);
		
		animator.SetBool("Teleporting", false);
	}

	public void EngineLoop(AudioClip clip)
	{
		// Starts the loop only if the engine source is idle and holds a different clip.
		if (!Utilities.SFX[1].isPlaying && Utilities.SFX[1].clip != clip)
		{
			Utilities.SFX[1].clip = clip;
			Utilities.SFX[1].loop = true;
			Utilities.SFX[1].Play();
		}
	}
	public void EngineSingle(AudioClip clip)
	{
		// Smoke runs only while not jammed.
		if(animator.GetBool("Jam"))		smoke.Stop();
		else							smoke.Play();

		// A different clip restarts the source; the same clip is left as it is.
		if (Utilities.SFX[1].clip != clip)
		{
			Utilities.SFX[1].clip = clip;
			Utilities.SFX[1].loop = false;
			Utilities.SFX[1].Play();
		}
	}

	public void DrillEmpty()
	{
		Utilities.SFX[2].clip = null;
		Utilities.SFX[2].loop = false;
		Utilities.SFX[2].Stop();
	}
	public void DrillLoop()
	{
		// Restarts the idle loop if the source stopped or another drill clip replaced it.
		if (!Utilities.SFX[2].isPlaying || Utilities.SFX[2].clip != Slot.AUDIOS["drill_idle"])
		{
			Utilities.SFX[2].clip = Slot.AUDIOS["drill_idle"];
			Utilities.SFX[2].loop = true;
			Utilities.SFX[2].Play();
		}
	}
	public void DrillSingle(AudioClip clip)
	{
		if (Utilities.SFX[2].clip != clip)
		{
			Utilities.SFX[2].clip = clip;
			Utilities.SFX[2].loop = false;
			Utilities.SFX[2].Play();
		}
	}

	public void FlyLoop(AudioClip clip)
	{
		transform.parent.GetComponent<Machine>().HideMill();
		// A fly sound that is already playing is left alone, even if it is a different clip.
		if (!Utilities.SFX[3].isPlaying)
		{
			Utilities.SFX[3].clip = clip;
			Utilities.SFX[3].loop = true;
			Utilities.SFX[3].Play();
		}
	}
	public void FlySingle(AudioClip clip)
	{
		if(animator.GetBool("Jam"))		smoke.Stop();
		else							smoke.Play();

		if (Utilities.SFX[3].clip != clip)
		{
			Utilities.SFX[3].clip = clip;
			Utilities.SFX[3].loop = false;
			Utilities.SFX[3].Play();
		}
	}

	private void Awake()
	{
		animator = GetComponent<Animator>();
	}
}
