/*
 * Plays short interface sounds through a small pool of AudioSources used in turn. Start calls Init
 * on each serialized group of buttons, tabs and dialog screens, which subscribes to its controls'
 * events. Those handlers then call Play with the group's clip for that event.
 */
using UnityEngine;
using System;

public class UISoundManager : MonoBehaviour
{
	[Serializable]
	public class ButtonSound
	{
		public string name;
		public AudioClip focusSound;
		public AudioClip clickSound;
		public UIButton[] buttons;

		UISoundManager manager;
		
		public void Init (UISoundManager manager)
		{
			this.manager = manager;

			for (int i=0; i < buttons.Length; i++) 
			{
				// A handler is added only for sounds that are set, so a group with no clip for an
				// event stays silent for it.
				if (focusSound != null)
				{
					buttons[i].onFocused += OnButtonFocused;
				}

				if (clickSound != null)
				{
					buttons[i].onClicked += OnButtonClicked;
				}
			}
		}

		void OnButtonFocused (UIButton button)
		{
			manager.Play (focusSound);
		}

		void OnButtonClicked (UIButton button)
		{
			manager.Play (clickSound);
		}
	}

	[Serializable]
	public class TapSound
	{
		public string name;
		public AudioClip clickSound;
		public UITabButton[] tabs;
	
		UISoundManager manager;

		public void Init (UISoundManager manager)
		{
			this.manager = manager;
			
			for (int i=0; i < tabs.Length; i++) 
			{
				if (clickSound != null)
				{
					tabs[i].onClicked += OnTabClicked;
				}
			}
		}
		
		void OnTabClicked (UITabButton tab)
		{
			manager.Play (clickSound);
		}

	}
	
	[Serializable]
	public class DialogSound
	{
		public string name;
		public AudioClip openSound;
		public AudioClip closeSound;
		public UIScreen[] screens;
		
		UISoundManager manager;
		
		public void Init (UISoundManager manager)
		{
			this.manager = manager;
			
			for (int i=0; i < screens.Length; i++) 
			{
				if (openSound != null)
				{
					screens[i].onShowed += OnScreenShowed;
				}

				if (closeSound != null)
				{
					screens[i].onClosed += OnScreenClosed;
				}
			}
		}
		
		void OnScreenShowed (UIScreen screen)
		{
			manager.Play (openSound);
		}
		
		void OnScreenClosed (UIScreen screen)
		{
			manager.Play (closeSound);
		}
	}
	
	public AudioSource[] audioSources;
	public ButtonSound[] buttonsSounds;
	public TapSound[] tabsSounds;
	public DialogSound[] dialogsSounds;

	int audioSourceIndex;
	
	void Start ()
	{
		for (int i=0; i < buttonsSounds.Length; i++) 
		{
			buttonsSounds[i].Init (this);
		}

		for (int i=0; i < tabsSounds.Length; i++) 
		{
			tabsSounds[i].Init (this);
		}

		for (int i=0; i < dialogsSounds.Length; i++) 
		{
			dialogsSounds[i].Init (this);
		}
	}
	

	public void Play (AudioClip clip)
	{
		AudioSource audioSource = GetAudioSource ();

		// Stopping the chosen source cuts off whatever it was still playing, so the pool size
		// limits how many sounds overlap.
		audioSource.Stop ();
		audioSource.clip = clip;
		audioSource.Play ();
	}

	AudioSource GetAudioSource ()
	{
		// The index advances before use, so with 3 sources the order is 1, 2, 0, 1 and so on.
		audioSourceIndex = (audioSourceIndex + 1) % audioSources.Length;
		return audioSources [audioSourceIndex];
	}
}
