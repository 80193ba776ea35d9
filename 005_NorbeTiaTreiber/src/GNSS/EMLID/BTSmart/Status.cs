/*
 * JSON model of a stream status message: correction inputs, each with a state and RTCM message
 * counts by type, and position outputs with their state. DeserializePayload reads the nested
 * payload.payload object. StreamStatus.Update takes over another instance's two lists by
 * reference.
 */
using IXRITRA.Funktionen.MVVM;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace NorbeTia.Treiber.GNSS.EMLID.BTSmart
{
    public class StreamStatus:gsBindableBase
    {
        /// <summary>
        /// Both lists stay null until a deserialized message or Update supplies them.
        /// </summary>
        private List<PositionOutput> _PositionOutput;

        [JsonPropertyName("correction_input")]
        public List<CorrectionInput> CorrectionInput
        {
            get { return _CorrectionInput; }
            set { SetProperty(ref _CorrectionInput, value); }
        }

        private List<CorrectionInput> _CorrectionInput;

        [JsonPropertyName("position_output")]

        public List<PositionOutput> PositionOutput
        {
            get { return _PositionOutput; }
            set { SetProperty(ref _PositionOutput, value); }
        }

        public void Update (StreamStatus streamStatus)
        {
            CorrectionInput = streamStatus.CorrectionInput;
            PositionOutput = streamStatus.PositionOutput;
        }

        /// <summary>
        /// Throws KeyNotFoundException when either payload level is missing.
        /// </summary>
        public static StreamStatus DeserializePayload(JsonDocument document)
        {
            JsonElement root = document.RootElement;
            root = root.GetProperty("payload");
            return JsonSerializer.Deserialize<StreamStatus>(root.GetProperty("payload"));
        }
    }

    /// <summary>
    /// State is kept as the raw string from the message.
    /// </summary>
    public class CorrectionInput: gsBindableBase
    {
        private string _State;

        [JsonPropertyName("state")]
        public string State
        {
            get { return _State; }
            set { SetProperty(ref _State, value); }
        }

        private List<RtcmMessage> _RtcmMessages;

        [JsonPropertyName("rtcm_messages")]
        public List<RtcmMessage> RtcmMessages
        {
            get { return _RtcmMessages; }
            set { SetProperty(ref _RtcmMessages, value); }
        }
    }

    public class RtcmMessage:gsBindableBase
    {
        private int _Count;

        [JsonPropertyName("count")]
        public int Count
        {
            get { return _Count; }
            set { SetProperty(ref _Count, value); }
        }
        private int _Type;

        [JsonPropertyName("type")]
        public int Type
        {
            get { return _Type; }
            set { SetProperty(ref _Type, value); }
        }


    }

    public class PositionOutput: gsBindableBase
    {
        private string _State;

        [JsonPropertyName("state")]
        public string State
        {
            get { return _State; }
            set { SetProperty(ref _State, value); }
        }

    }
}
