namespace UccSipPhone
{
    /// <summary>
    /// delegate for sip call state changed
    /// </summary>
    /// <param name="sipCallInfo"></param>
    public delegate void CallStateChangedDelegate(UccSipCallInfo sipCallInfo);
    /// <summary>
    /// delegate for incoming sip call
    /// </summary>
    /// <param name="sipCallInfo"></param>
    public delegate void IncomingCallDelegate(UccSipCallInfo sipCallInfo);
    /// <summary>
    /// incoming sip call event handler
    /// </summary>
    /// <param name="sipCallInfo"></param>
    public delegate void IncomingSipCallEventHandler(UccSipCallInfo sipCallInfo);
    /// <summary>
    /// sip call changed event handler
    /// </summary>
    /// <param name="sipCallInfo"></param>
    public delegate void SipCallStateChangedEventHandler(UccSipCallInfo sipCallInfo);

    /// <summary>
    /// sip audio state changed event handler
    /// </summary>
    /// <param name="accountId"></param>
    /// <param name="callId"></param>
    /// <param name="audioState"></param>
    /// <param name="isUsingSrtp"></param>
    public delegate void SipAudioStateChangedEventHandler(int accountId, string callId, int audioState,
        [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool isUsingSrtp);
    /// <summary>
    /// sip registration state changed event handler
    /// </summary>
    /// <param name="accountId"></param>
    /// <param name="registered"></param>
    /// <param name="statusCode"></param>
    /// <param name="statusMessage"></param>
    public delegate void SipRegistrationStateChangedEventHandler(int accountId,
        [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool registered, int statusCode, string statusMessage);
    /// <summary>
    /// sip video keypress event handler
    /// </summary>
    /// <param name="accountId"></param>
    /// <param name="callId"></param>
    /// <param name="keyDown"></param>
    /// <param name="wParam"></param>
    /// <param name="lParam"></param>
    /// <param name="unicodeChars"></param>
    public delegate void SipVideoKeypressEventHandler(int accountId, string callId,
        [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool keyDown, uint wParam, uint lParam, string unicodeChars);
    /// <summary>
    /// sip video mouse button event handler
    /// </summary>
    /// <param name="accountId"></param>
    /// <param name="callId"></param>
    /// <param name="buttonIndex"></param>
    /// <param name="buttonDown"></param>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="remoteX"></param>
    /// <param name="remoteY"></param>
    public delegate void SipVideoMouseButtonEventHandler(int accountId, string callId, int buttonIndex,
        [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool buttonDown, int x, int y, int remoteX, int remoteY);
    /// <summary>
    /// sip video mouse move event handler
    /// </summary>
    /// <param name="accountId"></param>
    /// <param name="callId"></param>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="remoteX"></param>
    /// <param name="remoteY"></param>
    /// <param name="buttonState"></param>
    public delegate void SipVideoMouseMoveEventHandler(int accountId, string callId, int x, int y,
        int remoteX, int remoteY, int buttonState);
    /// <summary>
    /// sip video mouse wheel event handler
    /// </summary>
    /// <param name="accountId"></param>
    /// <param name="callId"></param>
    /// <param name="deltaX"></param>
    /// <param name="deltaY"></param>
    public delegate void SipVideoMouseWheelEventHandler(int accountId, string callId, int deltaX, int deltaY);
    /// <summary>
    /// sip video negotiated event handler
    /// </summary>
    /// <param name="accountId"></param>
    /// <param name="callId"></param>
    /// <param name="negotiatedVideoCodec"></param>
    public delegate void SipVideoNegotiatedEventHandler(int accountId, string callId,
        [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool negotiatedVideoCodec);
    /// <summary>
    /// sip video state changed event handler
    /// </summary>
    /// <param name="accountId"></param>
    /// <param name="callId"></param>
    /// <param name="hWndPeer"></param>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <param name="receivingVideo"></param>
    /// <param name="captureDevice"></param>
    /// <param name="transmittingVideo"></param>
    /// <param name="justReceivedRtpData"></param>
    public delegate void SipVideoStateChangedEventHandler(int accountId, string callId, int hWndPeer,
        int width, int height,
        [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool receivingVideo,
        int captureDevice,
        [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool transmittingVideo,
        [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool justReceivedRtpData);
    /// <summary>
    /// stop audio playback event handler
    /// </summary>
    /// <param name="guid"></param>
    public delegate void WavePlaybackStoppedEventHandler(string guid);
    /// <summary>
    /// certificate info event handler, called when account registration status changed
    /// </summary>
    /// <param name="certInfo"></param>
    /// <param name="host"></param>
    /// <param name="tlsState"></param>
    public delegate void TlsStateChangedEventHandler(string certInfo, string host, uint tlsState);

    /// <summary>
    /// sip registration state changed event handler
    /// </summary>
    /// <param name="accountId"></param>
    /// <param name="registered"></param>
    /// <param name="reasonCode"></param>
    /// <param name="reasonMessage"></param>
    public delegate void SipRegistrationStateChangedDelegate(int accountId,
        [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool registered, int reasonCode, string reasonMessage);
    /// <summary>
    /// sip audio state changed event
    /// </summary>
    /// <param name="accountId"></param>
    /// <param name="callId"></param>
    /// <param name="audioState"></param>
    /// <param name="isUsingSrtp"></param>
    public delegate void SipAudioStateChangedDelegate(int accountId, string callId, int audioState,
        [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool isUsingSrtp);
    /// <summary>
    /// sip video negotiated event
    /// </summary>
    /// <param name="accountId"></param>
    /// <param name="callId"></param>
    /// <param name="negotiatedVideoCodec"></param>
    public delegate void SipVideoNegotiatedDelegate(int accountId, string callId,
        [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool negotiatedVideoCodec);
    /// <summary>
    /// sip video state changed event
    /// </summary>
    /// <param name="accountId"></param>
    /// <param name="callId"></param>
    /// <param name="hWndPeer"></param>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <param name="receivingVideo"></param>
    /// <param name="captureDevice"></param>
    /// <param name="transmittingVideo"></param>
    /// <param name="justReceivedRtpData"></param>
    public delegate void SipVideoStateChangedDelegate(int accountId, string callId, int hWndPeer,
        int width, int height,
        [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool receivingVideo,
        int captureDevice,
        [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool transmittingVideo,
        [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool justReceivedRtpData);
    /// <summary>
    /// sip video window keypress event
    /// </summary>
    /// <param name="accountId"></param>
    /// <param name="callId"></param>
    /// <param name="keyDown"></param>
    /// <param name="wParam"></param>
    /// <param name="lParam"></param>
    /// <param name="unicodeChars"></param>
    public delegate void SipVideoWindowKeypressDelegate(int accountId, string callId,
        [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool keyDown, uint wParam, uint lParam, string unicodeChars);
    /// <summary>
    /// sip video window mouse button event
    /// </summary>
    /// <param name="accountId"></param>
    /// <param name="callId"></param>
    /// <param name="buttonIndex"></param>
    /// <param name="buttonDown"></param>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="remoteX"></param>
    /// <param name="remoteY"></param>
    public delegate void SipVideoWindowMouseButtonDelegate(int accountId, string callId, int buttonIndex,
        [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool buttonDown, int x, int y, int remoteX, int remoteY);
    /// <summary>
    /// sip video window mouse move event
    /// </summary>
    /// <param name="accountId"></param>
    /// <param name="callId"></param>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="remoteX"></param>
    /// <param name="remoteY"></param>
    /// <param name="buttonState"></param>
    public delegate void SipVideoWindowMouseMoveDelegate(int accountId, string callId, int x, int y,
        int remoteX, int remoteY, int buttonState);
    /// <summary>
    /// sip video window mouse wheel event
    /// </summary>
    /// <param name="accountId"></param>
    /// <param name="callId"></param>
    /// <param name="deltaX"></param>
    /// <param name="deltaY"></param>
    public delegate void SipVideoWindowMouseWheelDelegate(int accountId, string callId,
        int deltaX, int deltaY);
    /// <summary>
    /// playback stopped event
    /// </summary>
    /// <param name="guid"></param>
    public delegate void WavePlaybackStoppedDelegate(string guid);
    /// <summary>
    /// TLS changed event, called when account registration status changed
    /// </summary>
    /// <param name="tlsCertInfo"></param>
    /// <param name="tlsHost"></param>
    /// <param name="tlsState"></param>
    public delegate void TlsStateChangedDelegate(string tlsCertInfo, string tlsHost, uint tlsState);
}
