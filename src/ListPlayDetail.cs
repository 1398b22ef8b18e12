/*
 * Holds one frame-range playback entry for GUIManager. Equality and the hash use only the clip, so
 * two entries for the same MovieClip count as equal.
 */
using UnityEngine;
using System;
using pumpkin.display;

public class ListPlayDetail
{
	/// <summary>
	/// Set to 0 by the constructor; _UpdateUniSwf handles only type 0.
	/// </summary>
	public int type;
	public MovieClip mc;
	public int startFrame;
	public int endFrame;
	public float step;
	public float complete;
	public Action<MovieClip> completeDelegate;

	public ListPlayDetail(MovieClip mc, int startFrame, int endFrame, Action<MovieClip> completeDelegate)
	{
		this.type = 0;
		this.mc = mc;
		this.startFrame = startFrame;
		this.endFrame = endFrame;
		this.completeDelegate = completeDelegate;
	}

	public override bool Equals(object ob)
	{
		return (ob as ListPlayDetail).mc == mc;
	}

	public override int GetHashCode()
	{
		return mc.GetHashCode();
	}
}
