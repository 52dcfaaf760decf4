/*
 * Creates the audio objects from prefabs and keeps the player's music and sound volumes. Setup
 * instantiates the playlist and master audio prefabs. It then takes the volumes from the saved
 * userdata, or from a new Userdata.Audio, and sends both volume-changed messages, so the handlers
 * that serve later changes also apply the starting levels. The handlers clamp each volume and
 * write it into the userdata and into MasterAudio's static volume properties. OnGetAudioState
 * reports the stored values back.
 */
using UnityEngine;
using Larva;

namespace DragonPop
{
    public class AudioController : MessageBehaviour
    {
        public class Settings
        {
            public GameObject masterAudio;
            public GameObject playlistController;
        }

        public class AudioState
        {
            public float musicVolume;
            public float soundVolume;
        }

        private MasterAudio masterAudio;
        private Userdata.Audio userdata;

        [Inject]
        public Settings Defaults { get; set; }

        [Inject]
        public UserdataController UserdataController { get; set; }

        /// <summary>
        /// Null when no master audio prefab was configured or the instance has no MasterAudio
        /// component.
        /// </summary>
        public MasterAudio Audio
        {
            get { return masterAudio; }
        }

        public override void Setup()
        {
            base.Setup();

            if (Defaults != null)
            {
                if (Defaults.playlistController != null)
                {
                    GameObject newPlaylistController = (GameObject)GameObject.Instantiate(Defaults.playlistController);
                    // Renaming drops the "(Clone)" suffix that Unity adds to the names of
                    // instantiated objects.
                    newPlaylistController.name = "PlaylistController";
                }

                if (Defaults.masterAudio != null)
                {
                    GameObject newMasterAudio = (GameObject)GameObject.Instantiate(Defaults.masterAudio);
                    newMasterAudio.name = "MasterAudio";

                    // Hook into the control fields in MasterAudio.
                    masterAudio = newMasterAudio == null ? null : newMasterAudio.GetComponent<MasterAudio>();
                }
            }

            // Setup volumes.
            if (UserdataController != null && UserdataController.TheUserdata != null && UserdataController.TheUserdata.audio != null)
            {
                userdata = UserdataController.TheUserdata.audio;
            }
            else
            {
                userdata = new Userdata.Audio();
            }

            // These go out only after userdata is assigned, since the volume handlers write into
            // it.
            SendMessage(new MusicVolumeChangedMessage(userdata.musicVolume));
            SendMessage(new SoundVolumeChangedMessage(userdata.soundVolume));
        }

        [Messages.Message]
        public void OnMusicVolumeChanged(MusicVolumeChangedMessage message)
        {
            // Clamped to 0..1, so a value of 1.4 is stored and applied as 1. Setup must have run
            // first, because userdata is assigned there.
            userdata.musicVolume = Mathf.Clamp(message.value, 0f, 1f);

            // I don't use the volume controls on the master audio object because it doesn't handle pausing well.
            MasterAudio.PlaylistMasterVolume = userdata.musicVolume;
        }

        [Messages.Message]
        public void OnSoundVolumeChanged(SoundVolumeChangedMessage message)
        {
            userdata.soundVolume = Mathf.Clamp(message.value, 0f, 1f);
            MasterAudio.MasterVolumeLevel = userdata.soundVolume;
        }

            [Messages.Message]
        public void OnGetAudioState(GetAudioStateMessage message)
        {
            // Fills the caller's message in place, and the caller reads the values after sending
            // it.
            message.state.musicVolume = userdata.musicVolume;
            message.state.soundVolume = userdata.soundVolume;
        }

        // MasterAudio expects these to be strings.
        public void PlaySound(string name)
        {
            // Only the empty string is skipped; a null name is passed on to MasterAudio.
            if (name != string.Empty)
            {
                MasterAudio.PlaySoundAndForget(name);
            }
        }

        // MasterAudio expects these to be strings.
        public void PlaySound(string name, Vector3 position)
        {
            if (name != string.Empty)
            {
                MasterAudio.PlaySound3DAtVector3AndForget(name, position);
            }
        }
        
        // MasterAudio expects these to be strings.
        public void PlaySound(string name, Transform transform)
        {
            if (name != string.Empty)
            {
                MasterAudio.PlaySound3DAtTransformAndForget(name, transform);
            }
        }
    }
}
