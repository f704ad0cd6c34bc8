/*
 * Keeps a managed snapshot of one SIP call, copied from a native pjsua call info record: its ids,
 * its numeric pjsua state, reason and media codes, and its SIP Call-ID. Header values, SRTP use,
 * auto-answer settings and video settings are passed in beside that record. Init does not set the
 * Accepted, HangupCalled and incoming-event flags or the audio levels; they change through their
 * properties. Update pulls the changing part of a newer snapshot of the same call into this one,
 * so an existing object keeps its identity, headers, flags and creation time. Header strings
 * arrive as native std::basic_string pointers and are read straight from their memory layout.
 */
namespace UccSipPhone
{
  using System;
  using System.Runtime.InteropServices;

    public partial class UccSipCallInfo : IDisposable
    {
      //////////////////
      // Public API
      //////////////////
      public unsafe UccSipCallInfo(pjsua_call_info* callInfo, bool autoAnswer, int autoAnswerTimeout, std.basic_string* uciCallId, std.basic_string* uciCallIdSwitchPhone, std.basic_string* alertInfoHeaderValue, std.basic_string* assertedIdentity, bool isUsingSrtp, int hWndPeer, int width, int height, bool receivingVideo, int captureDevice, bool transmittingVideo)
      {
        // The hangup cause code is always passed as 0 here, so a new snapshot starts with 0 until
        // Update copies one from another object.
        Init(callInfo, autoAnswer, autoAnswerTimeout, 0, uciCallId, uciCallIdSwitchPhone, alertInfoHeaderValue, assertedIdentity, isUsingSrtp, hWndPeer, width, height, receivingVideo, captureDevice, transmittingVideo);
      }

      ~UccSipCallInfo()
      {
        // Call the Dispose function
        Dispose(false);
      }

      // Get Methods
      public int PjSuaCallId => m_pjsua_call_id;
      public int PjSuaAccId => m_pjsua_acc_id;
      public int PjSuaCallState => m_pjsua_callState;
      public int PjSuaAudioState
      {
        get => m_pjsua_audioState;
        set => m_pjsua_audioState = value;
      }
      public bool IsUsingSrtp
      {
        get
        {
          return m_isUsingSrtp;
        }
        set
        {
          m_isUsingSrtp = value;
        }
      }
      public int PjSuaCallReason => m_pjsua_callReason;
      public string SipCallId => m_sipCallId;
      public string UciCallId
      {
        get => m_uciCallId;
        set => m_uciCallId = value;
      }
      public string UciCallIdSwitchPhone
      {
        get => m_uciCallIdSwitchPhone;
        set => m_uciCallIdSwitchPhone = value;
      }
      public string AlertInfoHeaderValue
      {
        get => m_alertInfoHeaderValue;
        set => m_alertInfoHeaderValue = value;
      }
      public string AssertedIdentityHeaderValue
      {
        get => m_assertedIdentityValue;
        set => m_assertedIdentityValue = value;
      }
      public bool AutoAnswer => m_autoAnswer;
      public int AutoAnswerTimeout => m_autoAnswerTimeout;
      // Set Methods
      public bool Disconnected
      {
        // The call counts as disconnected when the raw state code equals 6.
        get => m_pjsua_callState == 6;
        // Setting true forces the state code to 6. Setting false is ignored, so this property
        // cannot move a call back out of that state.
        set
        {
          if (value is true)
          {
            m_pjsua_callState = 6;
          }
        }
      }
      /// <summary>
      /// Compares the raw state code with 2; Init, Update and the Disconnected setter are what
      /// assign that code.
      /// </summary>
      public bool Ringing => m_pjsua_callState == 2;
      public bool Accepted
      {
        get
        {
          return m_accepted;
        }
        set
        {
          m_accepted = value;
        }
      }
      public bool HangupCalled
      {
        get
        {
          return m_hangupCalled;
        }
        set
        {
          m_hangupCalled = value;
        }
      }
      public bool ReceivedIncomingSipCallEvent
      {
        get
        {
          return m_receivedIncomingSipCallEvent;
        }
        set
        {
          m_receivedIncomingSipCallEvent = value;
        }
      }
      public float TxLevel
      {
        get => m_txLevel;
        set => m_txLevel = value;
      }

      public float RxLevel
      {
        get => m_rxLevel;
        set => m_rxLevel = value;
      }

      public int AsteriskHangupCauseCode
      {
        get
        {
          return m_asteriskHangupCauseCode;
        }
      }
      // Video link state
      public bool ReceivingVideo
      {
        get
        {
          return m_receivingVideo;
        }
        set
        {
          m_receivingVideo = value;
        }
      }

      public bool TransmittingVideo
      {
        get
        {
          return m_transmittingVideo;
        }
        set
        {
          m_transmittingVideo = value;
        }
      }

      public bool ReceivedVideoRtp
      {
        get
        {
          return m_receivedVideoRtp;
        }
        set
        {
          m_receivedVideoRtp = value;
        }
      }
      // Video configuration
      public int VideoCaptureDevice
      {
        get => m_captureDevice;
        set => m_captureDevice = value;
      }

      public int PeerVideoWindowHandle
      {
        get => m_hWndPeer;
        set => m_hWndPeer = value;
      }

      public int PeerVideoWidth
      {
        get => m_wndPeerWidth;
        set => m_wndPeerWidth = value;
      }

      public int PeerVideoHeight
      {
        get => m_wndPeerHeight;
        set => m_wndPeerHeight = value;
      }

      public bool VideoNegotiated
      {
        get
        {
          return m_videoNegotiated;
        }
        set
        {
          m_videoNegotiated = value;
        }
      }
      /// <summary>
      /// Init sets this once from the local clock and Update leaves it alone, so it keeps the time
      /// this object was first built.
      /// </summary>
      public DateTime TimestampCreated => m_createdTimestamp;
      /// <summary>
      /// sipCallInfo must not be null. Copied: state, reason, audio state, SRTP flag, hangup cause
      /// and every video link field. Left as they were: account and call ids, SIP Call-ID,
      /// auto-answer settings, Alert-Info and asserted identity, the Accepted, HangupCalled and
      /// incoming-event flags, VideoNegotiated, audio levels and the timestamp.
      /// </summary>
      public void Update(UccSipCallInfo sipCallInfo)
      {
        // PjSua call info
        m_pjsua_callState = sipCallInfo.m_pjsua_callState;
        m_pjsua_callReason = sipCallInfo.m_pjsua_callReason;
        m_pjsua_audioState = sipCallInfo.m_pjsua_audioState;
        m_isUsingSrtp = sipCallInfo.m_isUsingSrtp;
        // Uci call ids
        if (!string.IsNullOrEmpty(sipCallInfo.m_uciCallId))
        {
          // A null or empty id in the newer snapshot does not wipe one already known. For example,
          // a stored id "abc" survives an update whose id is null.
          m_uciCallId = sipCallInfo.m_uciCallId;
        }
        if (!string.IsNullOrEmpty(sipCallInfo.m_uciCallIdSwitchPhone))
        {
          m_uciCallIdSwitchPhone = sipCallInfo.m_uciCallIdSwitchPhone;
        }
        // Copied unconditionally, so a newer snapshot made by the constructor resets a known cause
        // code to 0.
        m_asteriskHangupCauseCode = sipCallInfo.m_asteriskHangupCauseCode;
        // video ...
        m_hWndPeer = sipCallInfo.m_hWndPeer;
        m_wndPeerWidth = sipCallInfo.m_wndPeerWidth;
        m_wndPeerHeight = sipCallInfo.m_wndPeerHeight;
        m_receivingVideo = sipCallInfo.m_receivingVideo;
        m_captureDevice = sipCallInfo.m_captureDevice;
        m_transmittingVideo = sipCallInfo.m_transmittingVideo;
        m_receivedVideoRtp = sipCallInfo.m_receivedVideoRtp;
      }

      protected virtual void Dispose(bool disposing)
      {
        // Nothing to release
      }

      /// <summary>
      /// callInfo must point to a valid native record, while each header pointer may be null.
      /// Everything is copied into managed fields, so no pointer is kept after the call.
      /// </summary>
      private unsafe void Init(pjsua_call_info* callInfo, bool autoAnswer, int autoAnswerTimeout, int asteriskHangupCauseCode, std.basic_string* uciCallId, std.basic_string* uciCallIdSwitchPhone, std.basic_string* alertInfoHeaderValue, std.basic_string* assertedIdentity, bool isUsingSrtp, int hWndPeer, int width, int height, bool receivingVideo, int captureDevice, bool transmittingVideo)
      {
        // PjSua call info
        m_pjsua_acc_id = callInfo->acc_id;
        m_pjsua_call_id = callInfo->id;
        m_pjsua_callState = callInfo->state;
        m_pjsua_callReason = callInfo->last_status;
        m_pjsua_audioState = callInfo->media_status;
        // A pjsua string is a pointer plus a length with no guaranteed terminator, so exactly slen
        // bytes are decoded as UTF-8.
        m_sipCallId = Marshal.PtrToStringUTF8((IntPtr)callInfo->call_id.ptr, (int)callInfo->call_id.slen);
        m_isUsingSrtp = isUsingSrtp;
        m_autoAnswer = autoAnswer;
        m_autoAnswerTimeout = autoAnswerTimeout;
        m_asteriskHangupCauseCode = asteriskHangupCauseCode;
        // Header values
        m_uciCallId = ToManagedString(uciCallId);
        m_uciCallIdSwitchPhone = ToManagedString(uciCallIdSwitchPhone);
        m_alertInfoHeaderValue = ToManagedString(alertInfoHeaderValue);
        m_assertedIdentityValue = ToManagedString(assertedIdentity);
        // video ...
        m_hWndPeer = hWndPeer;
        m_wndPeerWidth = width;
        m_wndPeerHeight = height;
        m_receivingVideo = receivingVideo;
        m_captureDevice = captureDevice;
        m_transmittingVideo = transmittingVideo;
        m_createdTimestamp = DateTime.Now;
      }

      // A null pointer means the header is absent
      private static unsafe string ToManagedString(std.basic_string* value)
      {
        if (value == null)
        {
          return null;
        }
        // Follows the MSVC std::string layout. While the capacity _Myres is below 16, the
        // characters sit in the inline _Buf; otherwise _Ptr points to heap storage. For example, a
        // 10-byte value with capacity 15 is read from _Buf.
        sbyte* text = (value->_Myres < 16) ? value->_Buf : value->_Ptr;
        // _Mysize gives the byte count, so the text is decoded without needing a terminator.
        return Marshal.PtrToStringUTF8((IntPtr)text, (int)value->_Mysize);
      }
      //////////////////
      // Member variables
      //////////////////
      private int m_pjsua_acc_id;
      private int m_pjsua_call_id;
      /// <summary>
      /// Raw pjsua call state code; Disconnected and Ringing are both derived from it.
      /// </summary>
      private int m_pjsua_callState;
      private int m_pjsua_callReason;
      private int m_pjsua_audioState;
      private bool m_isUsingSrtp;
      private bool m_autoAnswer;
      private int m_autoAnswerTimeout;
      private string m_sipCallId;
      private string m_uciCallId;
      private string m_uciCallIdSwitchPhone;
      // Alert Info
      private string m_alertInfoHeaderValue;
      private string m_assertedIdentityValue;
      // Hangup
      private int m_asteriskHangupCauseCode;
      // events
      private bool m_accepted;
      private bool m_hangupCalled;
      // call events
      private bool m_receivedIncomingSipCallEvent;
      // video
      private bool m_videoNegotiated;
      // video
      private int m_hWndPeer;
      private int m_wndPeerWidth;
      private int m_wndPeerHeight;
      // video
      private bool m_receivingVideo;
      // video
      private int m_captureDevice;
      private bool m_transmittingVideo;
      // video
      private bool m_receivedVideoRtp;
      // Audio level
      private float m_rxLevel;
      /// <summary>
      /// Init and Update never set m_rxLevel or m_txLevel; they hold whatever was last assigned
      /// through RxLevel and TxLevel.
      /// </summary>
      private float m_txLevel;
      // timestamp
      private DateTime m_createdTimestamp;
      public void Dispose()
      {
        Dispose(true);
        GC.SuppressFinalize(this);
      }
    }
}
