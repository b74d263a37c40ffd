// Stand-in for Frostweep VoicePro (microphone capture, speakers and its Mirror voice transport),
// a device plug-in that cannot run here: the host gives the capture devices, which are silent; the
// recorder sends zeroed samples while it records, and the listener keeps the voice messages that
// reach this client.
using System;
using System.Collections.Generic;
using FrostweepGames.Plugins.Native;
using FrostweepGames.VoicePro.NetworkProviders.Mirror;
using Mirror;
using UnityEngine;

namespace FrostweepGames.Plugins.Native
{
    public static class CustomMicrophone
    {
        /// <summary>The capture devices the host gives.</summary>
        public static string[] devices = new string[0];
        public static bool HasConnectedMicrophoneDevices() => devices.Length > 0;
    }
}

namespace FrostweepGames.VoicePro
{
    public class Recorder : MonoBehaviour
    {
        public bool recording { get; private set; }
        public bool debugEcho;
        public string microphone { get; private set; }
        public event Action<string> RecordFailedEvent;

        public void RefreshMicrophones()
        {
            if (Array.IndexOf(CustomMicrophone.devices, microphone) < 0) microphone = null;
        }

        public void SetMicrophone(string device) => microphone = device;

        public void StartRecord()
        {
            if (microphone == null && CustomMicrophone.HasConnectedMicrophoneDevices()) microphone = CustomMicrophone.devices[0];
            if (microphone == null) RecordFailedEvent?.Invoke("no microphone device");
            else recording = true;
        }

        public void StopRecord() => recording = false;

        /// <summary>While recording, sends the server (once connected) a frame of the silent microphone's samples.</summary>
        void Update()
        {
            if (recording) NetworkClient.Send(new TransportVoiceMessage { sender = microphone, data = new byte[1024] });
        }
    }

    public class Listener : MonoBehaviour
    {
        public bool IsSpeakersMuted { get; private set; }
        public readonly List<TransportVoiceMessage> received = new();
        bool registered;

        void Update()
        {
            if (registered || !NetworkClient.active) return;
            registered = true;
            NetworkClient.RegisterHandler<TransportVoiceMessage>(m => { if (!IsSpeakersMuted) received.Add(m); }, true);
        }

        public void StartListen() => IsSpeakersMuted = false;
        public void StopListen() => IsSpeakersMuted = true;
    }
}

namespace FrostweepGames.VoicePro.NetworkProviders.Mirror
{
    public struct TransportVoiceMessage : NetworkMessage
    {
        public string sender;
        public byte[] data;
    }
}
