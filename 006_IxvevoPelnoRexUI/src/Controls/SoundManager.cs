using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Media;
using Ixvevo.PelnoRex.UI.Utility;

namespace Ixvevo.PelnoRex.UI.Controls
{
	/// <summary>
	/// This class manages all aspects of playing Sounds
	/// </summary>
	public static class SoundManager
	{
		/// <summary>
		/// True if tracing is enabled, false otherwise
		/// </summary>
		public static readonly TraceSwitch TraceSoundManager = new TraceSwitch("SoundManager", "SoundManager tracing", "0");

		/// <summary>
		/// The sound folder to use.  This is initialized in the static constructor.
		/// </summary>
		static string _soundFolder = string.Empty;

		/// <summary>
		/// The BetterMediaPlayer used to play Startup sounds.  
		/// </summary>		
		static readonly BetterMediaPlayer StartupPlayer = new BetterMediaPlayer();

		/// <summary>
		/// The BetterMediaPlayer used to play Alert Sounds.   
		/// </summary>
		static readonly BetterMediaPlayer AlertPlayer = new BetterMediaPlayer();

		/// <summary>
		/// The BetterMediaPlayer used to play Selection sounds 
		/// </summary>
		static readonly BetterMediaPlayer SelectionPlayer = new BetterMediaPlayer();

		/// <summary>
		/// The BetterMediaPlayer used to play NewContent Sounds
		/// </summary>
		static readonly BetterMediaPlayer NewContentPlayer = new BetterMediaPlayer();

		/// <summary>
		/// The BetterMediaPlayer used to play Maximize sounds
		/// </summary>
		static readonly BetterMediaPlayer MaximizePlayer = new BetterMediaPlayer();

		/// <summary>
		/// The BetterMediaPlayer used to play Minimize sounds
		/// </summary>
		static readonly BetterMediaPlayer MinimizePlayer = new BetterMediaPlayer();

		/// <summary>
		/// The BetterMediaPlayer use to play Throw sounds
		/// </summary>
		static readonly BetterMediaPlayer ThrowPlayer = new BetterMediaPlayer();

		/// <summary>
		/// The BetterMediaPlayer used to play Carousel sounds.
		/// </summary>
		static readonly BetterMediaPlayer CarouselPlayer = new BetterMediaPlayer();

		/// <summary>
		/// Static constructor to build up the list of player.  We only want to create these once for
		/// the life of the box.
		/// </summary>
		static SoundManager()
		{
			// The folder is the machine-wide application data folder, then a fixed Sounds
			// subfolder, then the configured sound family. It is built only once, here, so a later
			// change to SoundFamily has no effect until the process restarts.
			StringBuilder currentSoundFolder = new StringBuilder(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
			currentSoundFolder.Append("\\MellaDor\\PelnoRex\\SmartCenter\\Sounds\\");
			currentSoundFolder.Append(UserInterfaceOverridesAndCustomizations.SoundFamily);
			_soundFolder = currentSoundFolder.ToString();

			// If the folder is missing, no player is opened. PlaySound is still called on each
			// event but has no loaded file behind it.
			if (DoesSoundFolderExist())
			{
				// Start up sound
				CreateTempSounds(StartupPlayer, "Startup.wav");
				// Alert Sound
				CreateTempSounds(AlertPlayer, "Alert.wav");
				// Selection Sound
				CreateTempSounds(SelectionPlayer, "Selection.wav");
				// NewContent Sound
				CreateTempSounds(NewContentPlayer, "NewContent.wav");
				// Maximize Sound
				CreateTempSounds(MaximizePlayer, "Maximize.wav");
				// Minimize Sound
				CreateTempSounds(MinimizePlayer, "Minimize.wav");
				// Throw Sound
				CreateTempSounds(ThrowPlayer, "Throw.wav");
				// Carousel Sound
				CreateTempSounds(CarouselPlayer, "Carousel.wav");
			}
		}

		/// <summary>
		/// Checks to see if the Sound Folder Exists
		/// </summary>
		static bool DoesSoundFolderExist()
		{
			return Directory.Exists(_soundFolder);
		}

		/// <summary>
		/// Looks for a file with the tempname if found, then it opens a stream 
		/// and constructs the file used to make the sound.  If the file doesn't
		/// exist, we just don't do anything, which results in no sound.
		/// </summary>
		/// <param name="player">The player which is playing the sound</param>
		/// <param name="tempname">The temp name of the file to use.  This is just the name of the sound file <<Alert>>.wav.  We'll append the path.</param>
		static void CreateTempSounds(MediaPlayer player, string tempname)
		{
			// Can't do this if we don't have a default sound folder.  Just leave.	
			if (!DoesSoundFolderExist()) return;

			// OK, we have a sound folder, let's see if the wav file exists
			tempname = Path.Combine(_soundFolder, tempname);
			// A missing wav file is skipped without error. Only that one player stays unopened;
			// the other sounds still load.
			if (File.Exists(tempname))
			{
				// Each player opens its file once, in the static constructor. Nothing in this
				// class opens it again, so a file replaced on disk afterwards is not picked up.
				player.Open(new Uri(tempname, UriKind.Absolute));
			}
		}

		/// <summary>
		/// This method takes a SoundEvent and if the sound file for that particular event
		/// has been loaded, plays it.  If it hasn't been loaded, no sound is played.
		/// </summary>
		/// <param name="soundEvent">The sound event</param>
		public static void PlaySound(SoundEvent soundEvent)
		{
			// Values outside the listed cases fall through the switch and play nothing.
			switch (soundEvent)
			{
				case SoundEvent.Startup:
					StartupPlayer.ResetAndPlay();
					break;
				case SoundEvent.Alert:
					AlertPlayer.ResetAndPlay();
					break;
				case SoundEvent.Selection:
					SelectionPlayer.ResetAndPlay();
					break;
				case SoundEvent.NewContent:
					// NewContent is the one event that goes through PlayIfNotAlreadyPlaying
					// instead of ResetAndPlay. This keeps quick repeats of new content from
					// restarting its sound.
					NewContentPlayer.PlayIfNotAlreadyPlaying();
					break;
				case SoundEvent.Maximize:
					MaximizePlayer.ResetAndPlay();
					break;
				case SoundEvent.Minimize:
					MinimizePlayer.ResetAndPlay();
					break;
				case SoundEvent.Throw:
					ThrowPlayer.ResetAndPlay();
					break;
				case SoundEvent.Carousel:
					CarouselPlayer.ResetAndPlay();
					break;
			}
		}
	}
}
