/*
 * Wraps a process-wide PJSUA SIP stack for managed callers. The constructor brings the stack up
 * once under a static lock and records the default account. The On* methods receive native event
 * data and raise the matching .NET event only when it belongs to that account; TLS and
 * wave-playback notifications are filtered by the headless flag instead. Any thread that calls
 * into PJLIB first goes through RegisterThreadWithPjLib, which keeps a native linked list of
 * thread descriptors that DestroyStack frees after teardown. Disposing any agent destroys the
 * shared stack for all of them.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Permissions;
using NLog;

namespace UccSipPhone
{
	public partial class UccSipUserAgent : IDisposable
	{
		/// <summary>
		/// Default PJSUA account id, read at construction. Every account-scoped callback drops
		/// events whose account id differs from it.
		/// </summary>
		private int m_accountId;

		/// <summary>
		/// These two values are copied into the media transport config. They only take effect when
		/// this agent is the one that starts the stack.
		/// </summary>
		private int m_ownRtpPortStart;

		private int m_ownRtpPortRange;

		/// <summary>
		/// When true, OnTlsStateChanged and OnWavePlaybackStopped return without raising their
		/// events.
		/// </summary>
		private bool m_isHeadlesClient;

		/// <summary>
		/// Shared by all agents. It is set only after every start step returns 0, and cleared again
		/// by DestroyStack.
		/// </summary>
		private static bool m_isUserAgentInitialized;

		/// <summary>
		/// Guards stack start-up, teardown and the thread-record list. It is created in the static
		/// constructor, so it exists before any agent does.
		/// </summary>
		private static object m_lock;

		/// <summary>
		/// Head of a singly linked list of natively allocated thread records, newest first. Each
		/// record holds the descriptor PJLIB was given for one registered thread, so it must stay
		/// allocated while PJLIB is alive.
		/// </summary>
		private static unsafe PjThreadInfo* m_ppjThreadInfos;

		/// <summary>
		/// Backing multicast delegates for the public events below. Each On* method copies its
		/// field to a local before the null check, so a concurrent remove cannot null it between
		/// the check and the call.
		/// </summary>
		private IncomingSipCallEventHandler m_incomingSipCallEvent;

		private SipCallStateChangedEventHandler m_sipCallStateChangedEvent;

		private SipRegistrationStateChangedEventHandler m_sipRegistrationStateChangedEvent;

		private SipAudioStateChangedEventHandler m_sipAudioStateChangedEvent;

		private SipVideoStateChangedEventHandler m_sipVideoStateChangedEvent;

		private SipVideoNegotiatedEventHandler m_sipVideoNegotiatedEvent;

		private SipVideoMouseButtonEventHandler m_sipVideoWindowMouseButtonEvent;

		private SipVideoMouseMoveEventHandler m_sipVideoWindowMouseMoveEvent;

		private SipVideoMouseWheelEventHandler m_sipVideoWindowMouseWheelEvent;

		private SipVideoKeypressEventHandler m_sipVideoWindowKeypressEvent;

		private TlsStateChangedEventHandler m_tlsStateChangedEvent;

		private WavePlaybackStoppedEventHandler m_wavePlaybackStoppedEvent;

		private IncomingCallDelegate m_incomingCallEventDelegate;

		private CallStateChangedDelegate m_callStateEventDelegate;

		private SipRegistrationStateChangedDelegate m_sipRegistrationStateEventDelegate;

		private SipAudioStateChangedDelegate m_sipAudioStateEventDelegate;

		private TlsStateChangedDelegate m_tlsStateEventDelegate;

		private SipVideoStateChangedDelegate m_sipVideoStateEventDelegate;

		private SipVideoNegotiatedDelegate m_sipVideoNegotiatedDelegate;

		private SipVideoWindowMouseButtonDelegate m_sipVideoWindowMouseButtonDelegate;

		private SipVideoWindowMouseMoveDelegate m_sipVideoWindowMouseMoveDelegate;

		private SipVideoWindowMouseWheelDelegate m_sipVideoWindowMouseWheelDelegate;

		private SipVideoWindowKeypressDelegate m_sipVideoWindowKeypressDelegate;

		private WavePlaybackStoppedDelegate m_wavePlaybackStoppedDelegate;

		private Logger m_logger;

		static UccSipUserAgent()
		{
			m_lock = new object();
		}

		/// <summary>
		/// The stack is process-wide: the first agent brings it up (SIP transport and its local
		/// account, RTP ports from ownRtpPortStart on) and the others share it and its account.
		/// </summary>
		public unsafe UccSipUserAgent(int ownRtpPortStart, int ownRtpPortRange, [MarshalAs(UnmanagedType.U1)] bool isHeadlessClient)
		{
			m_logger = LogManager.GetCurrentClassLogger();
			m_ownRtpPortStart = ownRtpPortStart;
			m_ownRtpPortRange = ownRtpPortRange;
			m_isHeadlesClient = isHeadlessClient;
			// Serialises agents constructed on different threads, so only one of them runs the
			// start-up sequence while the others wait and then share the result.
			lock (m_lock)
			{
				if (!m_isUserAgentInitialized)
				{
					// Each step runs only if every earlier one returned 0, so status ends up
					// holding the first failing code. For example, if media transport creation
					// fails, app_main is skipped and that code is logged and thrown.
					int status = Module1.pjsua_create();
					if (status == 0)
					{
						status = Module1.pjsua_init(null, null, null);
					}
					if (status == 0)
					{
						status = Module1.CreateTransportsAndLocalAccounts();
					}
					if (status == 0)
					{
						// The RTP port start and range go only into the media transports. For
						// example, 4000 and 100 make PJSUA take media ports from 4000 on within a
						// 100-port range.
						pjsua_transport_config rtpConfig = new pjsua_transport_config { port = (uint)m_ownRtpPortStart, port_range = (uint)m_ownRtpPortRange };
						status = Module1.pjsua_media_transports_create(&rtpConfig);
					}
					if (status == 0)
					{
						status = Module1.app_main();
					}
					// On any failure the partly built stack is destroyed and the flag stays false,
					// so a later constructor retries the whole sequence from pjsua_create.
					if (status != 0)
					{
						m_logger.Error("pjsua start failed: {0}", status);
						Module1.app_destroy();
						throw new ExternalException("pjsua start failed", status);
					}
					m_isUserAgentInitialized = true;
				}
				// Runs for every agent, including those that share an already started stack,
				// because the constructing thread may not be known to PJLIB yet. It must come
				// before pjsua_acc_get_default.
				RegisterThreadWithPjLib();
				// Every agent takes the current default account, so agents sharing the stack
				// normally share one account id and all receive the same events.
				m_accountId = Module1.pjsua_acc_get_default();
			}
		}

		/// <summary>
		/// Takes the stack down, for every agent.
		/// </summary>
		private unsafe void DestroyStack()
		{
			lock (m_lock)
			{
				// Makes a second Dispose, or a Dispose from another agent after teardown, a no-op.
				if (!m_isUserAgentInitialized)
				{
					return;
				}
				// The disposing thread must be known to PJLIB before the destroy calls run.
				RegisterThreadWithPjLib();
				Module1.DestroyTransportsAndLocalAccounts();
				Module1.app_destroy();
				m_isUserAgentInitialized = false;
				// PJLIB is gone, and with it its use of the registered threads' descriptors.
				while (m_ppjThreadInfos != null)
				{
					// Read next before the node is freed.
					PjThreadInfo* next = m_ppjThreadInfos->next;
					NativeMemory.Free(m_ppjThreadInfos);
					m_ppjThreadInfos = next;
				}
			}
		}

		/// <summary>
		/// Registers the calling thread with PJLIB unless it is known there already.
		/// </summary>
		private static unsafe void RegisterThreadWithPjLib()
		{
			lock (m_lock)
			{
				// Nonzero means this thread is registered already, so repeated calls from the same
				// thread allocate nothing.
				if (Module1.pj_thread_is_registered() != 0)
				{
					return;
				}
				// Native, zeroed memory rather than a managed object, so the descriptor cannot be
				// moved by the GC and stays valid for as long as PJLIB holds it.
				PjThreadInfo* threadInfo = (PjThreadInfo*)NativeMemory.AllocZeroed((nuint)sizeof(PjThreadInfo));
				// Linked in before registering, so DestroyStack frees the record even if
				// registration throws.
				threadInfo->next = m_ppjThreadInfos;
				m_ppjThreadInfos = threadInfo;
				int status = Module1.pj_thread_register(null, threadInfo->desc, &threadInfo->thread);
				if (status != 0)
				{
					throw new ExternalException("pj_thread_register", status);
				}
			}
		}

		public void OnIncomingCall(UccSipCallInfo sipCallInfo)
		{
			// Events for other accounts are ignored. The same filter opens each account-scoped
			// handler below.
			if (sipCallInfo.PjSuaAccId != m_accountId)
			{
				return;
			}
			m_logger.Trace("OnIncomingCall for account {0}", sipCallInfo.PjSuaAccId);
			IncomingSipCallEventHandler incomingSipCallEventHandler = m_incomingSipCallEvent;
			if (!(incomingSipCallEventHandler == null))
			{
				incomingSipCallEventHandler(sipCallInfo);
			}
		}

		public void OnCallStateChanged(UccSipCallInfo sipCallInfo)
		{
			if (sipCallInfo.PjSuaAccId != m_accountId)
			{
				return;
			}
			SipCallStateChangedEventHandler sipCallStateChangedEventHandler = m_sipCallStateChangedEvent;
			if (!(sipCallStateChangedEventHandler == null))
			{
				sipCallStateChangedEventHandler(sipCallInfo);
			}
		}

		public void OnSipRegistrationStateChanged(int accountId, [MarshalAs(UnmanagedType.U1)] bool registered, int statusCode, string statusMessage)
		{
			if (accountId != m_accountId)
			{
				return;
			}
			SipRegistrationStateChangedEventHandler sipRegistrationStateChangedEventHandler = m_sipRegistrationStateChangedEvent;
			if (!(sipRegistrationStateChangedEventHandler == null))
			{
				sipRegistrationStateChangedEventHandler(accountId, registered, statusCode, statusMessage);
			}
		}

		public void OnSipAudioStateChanged(int accountId, string callId, int audioState, [MarshalAs(UnmanagedType.U1)] bool isUsingSrtp)
		{
			if (accountId != m_accountId)
			{
				return;
			}
			SipAudioStateChangedEventHandler sipAudioStateChangedEventHandler = m_sipAudioStateChangedEvent;
			if (!(sipAudioStateChangedEventHandler == null))
			{
				sipAudioStateChangedEventHandler(accountId, callId, audioState, isUsingSrtp);
			}
		}

		public void OnTlsStateChanged(string certInfo, string host, uint tlsState)
		{
			// Headless agents never raise TLS state events. No account check applies here, so
			// every non-headless agent sees each notification.
			if (m_isHeadlesClient)
			{
				return;
			}
			TlsStateChangedEventHandler tlsStateChangedEventHandler = m_tlsStateChangedEvent;
			if (!(tlsStateChangedEventHandler == null))
			{
				tlsStateChangedEventHandler(certInfo, host, tlsState);
			}
		}

		public void OnSipVideoStateChanged(int accountId, string callId, int hWndPeer, int width, int height, [MarshalAs(UnmanagedType.U1)] bool receivingVideo, int captureDevice, [MarshalAs(UnmanagedType.U1)] bool transmittingVideo, [MarshalAs(UnmanagedType.U1)] bool justReceivedRtpData)
		{
			if (accountId != m_accountId)
			{
				return;
			}
			SipVideoStateChangedEventHandler sipVideoStateChangedEventHandler = m_sipVideoStateChangedEvent;
			if (!(sipVideoStateChangedEventHandler == null))
			{
				sipVideoStateChangedEventHandler(accountId, callId, hWndPeer, width, height, receivingVideo, captureDevice, transmittingVideo, justReceivedRtpData);
			}
		}

		public void OnSipVideoNegotiated(int accountId, string callId, [MarshalAs(UnmanagedType.U1)] bool negotiatedVideoCodec)
		{
			if (accountId != m_accountId)
			{
				return;
			}
			SipVideoNegotiatedEventHandler sipVideoNegotiatedEventHandler = m_sipVideoNegotiatedEvent;
			if (!(sipVideoNegotiatedEventHandler == null))
			{
				sipVideoNegotiatedEventHandler(accountId, callId, negotiatedVideoCodec);
			}
		}

		/// <summary>
		/// Local window coordinates and remote coordinates are passed through unchanged. The
		/// sdlButtonIndex value is forwarded as received.
		/// </summary>
		public void OnSipVideoWindowsMouseButton(int accountId, string callId, int sdlButtonIndex, [MarshalAs(UnmanagedType.U1)] bool buttonDown, int x, int y, int remoteX, int remoteY)
		{
			if (accountId != m_accountId)
			{
				return;
			}
			SipVideoMouseButtonEventHandler sipVideoMouseButtonEventHandler = m_sipVideoWindowMouseButtonEvent;
			if (!(sipVideoMouseButtonEventHandler == null))
			{
				sipVideoMouseButtonEventHandler(accountId, callId, sdlButtonIndex, buttonDown, x, y, remoteX, remoteY);
			}
		}

		/// <summary>
		/// buttonState is forwarded as received, alongside the local and remote coordinates.
		/// </summary>
		public void OnSipVideoWindowsMouseMove(int accountId, string callId, int x, int y, int remoteX, int remoteY, int buttonState)
		{
			if (accountId != m_accountId)
			{
				return;
			}
			SipVideoMouseMoveEventHandler sipVideoMouseMoveEventHandler = m_sipVideoWindowMouseMoveEvent;
			if (!(sipVideoMouseMoveEventHandler == null))
			{
				sipVideoMouseMoveEventHandler(accountId, callId, x, y, remoteX, remoteY, buttonState);
			}
		}

		public void OnSipVideoWindowsMouseWheel(int accountId, string callId, int deltaX, int deltaY)
		{
			if (accountId != m_accountId)
			{
				return;
			}
			SipVideoMouseWheelEventHandler sipVideoMouseWheelEventHandler = m_sipVideoWindowMouseWheelEvent;
			if (!(sipVideoMouseWheelEventHandler == null))
			{
				sipVideoMouseWheelEventHandler(accountId, callId, deltaX, deltaY);
			}
		}

		public void OnSipVideoWindowsKeypress(int accountId, string callId, [MarshalAs(UnmanagedType.U1)] bool keyDown, uint wParam, uint lParam, string unicodeChars)
		{
			if (accountId != m_accountId)
			{
				return;
			}
			SipVideoKeypressEventHandler sipVideoKeypressEventHandler = m_sipVideoWindowKeypressEvent;
			if (!(sipVideoKeypressEventHandler == null))
			{
				sipVideoKeypressEventHandler(accountId, callId, keyDown, wParam, lParam, unicodeChars);
			}
		}

		public void OnWavePlaybackStopped(string guid)
		{
			// Like TLS notifications, playback-stopped events are filtered only by the headless
			// flag, not by account.
			if (m_isHeadlesClient)
			{
				return;
			}
			WavePlaybackStoppedEventHandler wavePlaybackStoppedEventHandler = m_wavePlaybackStoppedEvent;
			if (!(wavePlaybackStoppedEventHandler == null))
			{
				wavePlaybackStoppedEventHandler(guid);
			}
		}

		public void SystestPlayTone(int audioDevice)
		{
			m_logger.Trace("()");
			try
			{
				// Before start-up or after teardown, the tone request is dropped silently.
				if (!m_isUserAgentInitialized)
				{
					return;
				}
				// Registers the calling thread before the native call. Any exception, including a
				// failed registration, is logged and swallowed rather than thrown to the caller.
				RegisterThreadWithPjLib();
				Module1.systest_play_tone(audioDevice);
			}
			catch (Exception e)
			{
				m_logger.ErrorException("", e);
			}
		}

		public virtual event IncomingSipCallEventHandler IncomingSipCallEvent
		{
			add
			{
				// Combine returns a new invocation list, so a raise that has already copied the
				// field keeps using the old list.
				m_incomingSipCallEvent = (IncomingSipCallEventHandler)Delegate.Combine(m_incomingSipCallEvent, value);
			}
			remove
			{
				m_incomingSipCallEvent = (IncomingSipCallEventHandler)Delegate.Remove(m_incomingSipCallEvent, value);
			}
		}

		public virtual event SipCallStateChangedEventHandler SipCallStateChangedEvent
		{
			add
			{
				m_sipCallStateChangedEvent = (SipCallStateChangedEventHandler)Delegate.Combine(m_sipCallStateChangedEvent, value);
			}
			remove
			{
				m_sipCallStateChangedEvent = (SipCallStateChangedEventHandler)Delegate.Remove(m_sipCallStateChangedEvent, value);
			}
		}

		public virtual event SipRegistrationStateChangedEventHandler SipRegistrationStateChangedEvent
		{
			add
			{
				m_sipRegistrationStateChangedEvent = (SipRegistrationStateChangedEventHandler)Delegate.Combine(m_sipRegistrationStateChangedEvent, value);
			}
			remove
			{
				m_sipRegistrationStateChangedEvent = (SipRegistrationStateChangedEventHandler)Delegate.Remove(m_sipRegistrationStateChangedEvent, value);
			}
		}

		public virtual event SipAudioStateChangedEventHandler SipAudioStateChangedEvent
		{
			add
			{
				m_sipAudioStateChangedEvent = (SipAudioStateChangedEventHandler)Delegate.Combine(m_sipAudioStateChangedEvent, value);
			}
			remove
			{
				m_sipAudioStateChangedEvent = (SipAudioStateChangedEventHandler)Delegate.Remove(m_sipAudioStateChangedEvent, value);
			}
		}

		public virtual event TlsStateChangedEventHandler TlsStateChangedEvent
		{
			add
			{
				m_tlsStateChangedEvent = (TlsStateChangedEventHandler)Delegate.Combine(m_tlsStateChangedEvent, value);
			}
			remove
			{
				m_tlsStateChangedEvent = (TlsStateChangedEventHandler)Delegate.Remove(m_tlsStateChangedEvent, value);
			}
		}

		public virtual event SipVideoStateChangedEventHandler SipVideoStateChangedEvent
		{
			add
			{
				m_sipVideoStateChangedEvent = (SipVideoStateChangedEventHandler)Delegate.Combine(m_sipVideoStateChangedEvent, value);
			}
			remove
			{
				m_sipVideoStateChangedEvent = (SipVideoStateChangedEventHandler)Delegate.Remove(m_sipVideoStateChangedEvent, value);
			}
		}

		public virtual event SipVideoNegotiatedEventHandler SipVideoNegotiatedEvent
		{
			add
			{
				m_sipVideoNegotiatedEvent = (SipVideoNegotiatedEventHandler)Delegate.Combine(m_sipVideoNegotiatedEvent, value);
			}
			remove
			{
				m_sipVideoNegotiatedEvent = (SipVideoNegotiatedEventHandler)Delegate.Remove(m_sipVideoNegotiatedEvent, value);
			}
		}

		public virtual event SipVideoMouseButtonEventHandler SipVideoWindowMouseButtonEvent
		{
			add
			{
				m_sipVideoWindowMouseButtonEvent = (SipVideoMouseButtonEventHandler)Delegate.Combine(m_sipVideoWindowMouseButtonEvent, value);
			}
			remove
			{
				m_sipVideoWindowMouseButtonEvent = (SipVideoMouseButtonEventHandler)Delegate.Remove(m_sipVideoWindowMouseButtonEvent, value);
			}
		}

		public virtual event SipVideoMouseMoveEventHandler SipVideoWindowMouseMoveEvent
		{
			add
			{
				m_sipVideoWindowMouseMoveEvent = (SipVideoMouseMoveEventHandler)Delegate.Combine(m_sipVideoWindowMouseMoveEvent, value);
			}
			remove
			{
				m_sipVideoWindowMouseMoveEvent = (SipVideoMouseMoveEventHandler)Delegate.Remove(m_sipVideoWindowMouseMoveEvent, value);
			}
		}

		public virtual event SipVideoMouseWheelEventHandler SipVideoWindowMouseWheelEvent
		{
			add
			{
				m_sipVideoWindowMouseWheelEvent = (SipVideoMouseWheelEventHandler)Delegate.Combine(m_sipVideoWindowMouseWheelEvent, value);
			}
			remove
			{
				m_sipVideoWindowMouseWheelEvent = (SipVideoMouseWheelEventHandler)Delegate.Remove(m_sipVideoWindowMouseWheelEvent, value);
			}
		}

		public virtual event SipVideoKeypressEventHandler SipVideoWindowKeypressEvent
		{
			add
			{
				m_sipVideoWindowKeypressEvent = (SipVideoKeypressEventHandler)Delegate.Combine(m_sipVideoWindowKeypressEvent, value);
			}
			remove
			{
				m_sipVideoWindowKeypressEvent = (SipVideoKeypressEventHandler)Delegate.Remove(m_sipVideoWindowKeypressEvent, value);
			}
		}

		public virtual event WavePlaybackStoppedEventHandler WavePlaybackStoppedEvent
		{
			add
			{
				m_wavePlaybackStoppedEvent = (WavePlaybackStoppedEventHandler)Delegate.Combine(m_wavePlaybackStoppedEvent, value);
			}
			remove
			{
				m_wavePlaybackStoppedEvent = (WavePlaybackStoppedEventHandler)Delegate.Remove(m_wavePlaybackStoppedEvent, value);
			}
		}

		/// <summary>
		/// Only the disposing path touches the stack; a call with false does nothing.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				// Destroys the shared stack. After this, every other agent finds it uninitialised
				// until a new agent starts it again.
				DestroyStack();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			// Dispose(true) has already released the stack, so finalization is suppressed.
			GC.SuppressFinalize(this);
		}
	}
}
