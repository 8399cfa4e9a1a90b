using UnityEngine;
using System.Collections.Generic;

public class MusicController : MonoBehaviour
{
	public bool onMainMenu = false;
	public AudioClip[] tracks; //set in Inspector

	//list of the random numbers for non repeating
	private List<int> loopList;

	//delay before the first battle track starts
	private float musicStartDelayTime = 0f;

	//audio source
	private AudioSource audio;
	
	public static MusicController instance  = null;
	
	void Awake()
	{
		instance = this;
		audio = GetComponent<AudioSource>();
		UpdateVolume();
		
		// Battle music waits at least one second after Awake.
		musicStartDelayTime = Time.time + 1;
		
		loopList = new List<int>();
		Shuffle();
	}

	public void UpdateVolume()
	{
		audio.volume = User.instance.GetMusicVolume();
	}
	
	public void FadeOutVolume()
	{
		// iTween moves volume to 0 and pitch to 1 over 0.4 s.
		if (audio.volume > 0f)
			iTween.AudioTo(gameObject, 0f, 1f, 0.4f);
	}
	
	void Update ()
	{
		//play battle tracks
		if (!onMainMenu)
		{
			// No new battle track starts while the volume is zero or once the opponent has
			// disconnected.
			if (!audio.isPlaying && audio.volume != 0f && Time.time >= musicStartDelayTime && User.instance.opponent.disconnected == false
				&& loopList != null)
			{
				//replay shuffle track orders if need
				if (loopList.Count == 0)
					Shuffle();
				
				//set new track and run
				audio.clip = tracks[loopList[0]];
				audio.Play();
				
				//remove current playing track from the playing list
				loopList.RemoveAt(0);
			}
		}
		//play main menu track
		else
		{
			if (!audio.isPlaying && audio.volume != 0f && User.instance.IsAuthorized())
				audio.Play();
		}
	}

	private void Shuffle()
	{
		List<int> shuffleList = new List<int>();
		for(int i = 1; i < tracks.Length; i++)
			shuffleList.Add(i);

		// loopList is refilled whenever there is a track; a single track repeats.
		if (tracks.Length > 0)
		{
			int index = -1;
			int value = -1;

			loopList.Clear();
			// Track 0 always plays first in each cycle; the rest follow in random order, each
			// once. With 4 tracks: 0, then e.g. 3, 1, 2.
			loopList.Add(0);
			for (int i = 1; i < tracks.Length; i++)
			{
				// Draws without replacement, so no index repeats within a cycle.
				index = UnityEngine.Random.Range(0, shuffleList.Count);
				value = shuffleList[index];
				shuffleList.RemoveAt(index);
				loopList.Add(value);
			}
		}
		shuffleList.Clear();
	}
	
	void OnDestroy()
	{
		if (loopList != null)
			loopList.Clear();
	}
}
