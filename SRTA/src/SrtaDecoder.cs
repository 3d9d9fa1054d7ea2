using System;

namespace SRTA
{
    /// <summary>
    /// Decodes and populates Behaviors by received SRTA payloads
    /// </summary>
    class SrtaDecoder
    {
        internal Action EmbedConnected;
        internal Action EmbedDisconnected;

        /// <summary>
        /// Sub decoders
        /// </summary>
        private readonly DiagnosticsDecoder _diagnostics;
        private readonly CommandsDecoder _commands;
        private readonly ReadbacksDecoder _readbacks;
        private readonly ReadbacksPublisher _readbacksPublisher;

        /// <summary>
        /// Provides notifications of embedded state changes
        /// </summary>
        internal event EventHandler<EmbedStateEventArgs> EmbedState;

        /// <summary>
        /// Provides notifications of new embedded information
        /// </summary>
        internal event EventHandler<EmbedInformationEventArgs> EmbedInformation;

        /// <summary>
        /// Provides notifications of new readbacks
        /// </summary>
        internal event EventHandler<EmbedReadbacksEventArgs> EmbedReadbacks;
     
        /// <summary>
        /// Enable publishing of diagnostics
        /// </summary>
        internal bool PublishDiagnostics { set => _diagnostics.PublishDiagnostics = value; }

        /// <summary>
        /// Instantiate a decoder instance
        /// </summary>
        internal SrtaDecoder()
        {
            // All sub decoders exist from construction, so Decode* calls before Start do not fail
            // but their events reach no subscriber.
            _diagnostics = new DiagnosticsDecoder();
            _commands = new CommandsDecoder();
            _readbacks = new ReadbacksDecoder();
            _readbacksPublisher = new ReadbacksPublisher();
        }

        /// <summary>
        /// Request decoder start operation
        /// </summary>
        internal void Start()
        {
            // The publisher is wired and started before the readbacks decoder can feed it.
            _readbacksPublisher.EmbedReadbacks += OnReadbacksFromPublisher;
            _readbacksPublisher.Start();

            // Subscribe
            _commands.EmbedConnected += OnEmbedConnected;
            _commands.EmbedDisconnected += OnEmbedDisconnected;
            _readbacks.EmbedState += OnEmbedState;
            _readbacks.EmbedInformation += OnEmbedInformation;
            _readbacks.EmbedReadbacks += OnEmbedReadbacks;

            _diagnostics.Start();
        }

        /// <summary>
        /// Request decoder stop operation
        /// </summary>
        internal void Stop()
        {
            // Stop goes in reverse of Start: decoders are detached before the publisher thread is
            // stopped.
            _diagnostics.Stop();

            // Unsubscribe
            _commands.EmbedConnected -= OnEmbedConnected;
            _commands.EmbedDisconnected -= OnEmbedDisconnected;
            _readbacks.EmbedState -= OnEmbedState;
            _readbacks.EmbedInformation -= OnEmbedInformation;
            _readbacks.EmbedReadbacks -= OnEmbedReadbacks;

            _readbacksPublisher.EmbedReadbacks -= OnReadbacksFromPublisher;
            // Unsubscribing first means readbacks still queued at stop are never forwarded.
            _readbacksPublisher.Stop();
        }

        /// <summary>
        /// Notifies when embed connected
        /// </summary>
        private void OnEmbedConnected()
        {
            EmbedConnected?.Invoke();
        }
        
        /// <summary>
        /// Notifies when embed disconnected
        /// </summary>
        private void OnEmbedDisconnected()
        {
            EmbedDisconnected?.Invoke();
        }

        /// <summary>
        /// Notifies when the embed state changed
        /// </summary>
        private void OnEmbedState(object sender, EmbedStateEventArgs e)
        {
            EmbedState?.Invoke(this, e);
        }

        /// <summary>
        /// Notifies on embedded information updates
        /// </summary>
        private void OnEmbedInformation(object sender, EmbedInformationEventArgs e)
        {
            EmbedInformation?.Invoke(this, e);
        }

        /// <summary>
        /// Passes readbacks to a publisher
        /// </summary>
        private void OnEmbedReadbacks(object sender, EmbedReadbacksEventArgs e)
        {
            // Readbacks go through the publisher thread so the receive path is not held up by
            // subscribers.
            _readbacksPublisher.AddReadbacks(e.Readbacks);
        }

        /// <summary>
        /// Notifies on readbacks update
        /// </summary>
        private void OnReadbacksFromPublisher(object sender, EmbedReadbacksEventArgs e)
        {
            EmbedReadbacks?.Invoke(this, e);
        }

        /// <summary>
        /// Decode packet of command type
        /// </summary>
        internal void DecodeCommands(byte[] payload)
        {
            // Connected and disconnected notifications arise from command payloads.
            _commands.DecodeCommandsPacket(payload);
        }

        /// <summary>
        /// Decode data stream packet
        /// </summary>
        internal void DecodeStream(byte[] payload)
        {

        }

        /// <summary>
        /// Decode configuration packet
        /// </summary>
        internal void DecodeConfiguration(byte[] payload)
        {

        }

        /// <summary>
        /// Decode readbacks packet
        /// </summary>
        internal void DecodeReadbacks(byte[] payload)
        {
            _readbacks.DecodeReadbacksPacket(payload);
        }

        /// <summary>
        /// Decode diagnostics packet
        /// </summary>
        internal void DecodeDiagnostics(byte[] payload)
        {
            _diagnostics.DecodeDiagnosticPacket(payload);
        }

        /// <summary>
        /// Saves velocity trap diagnostics data
        /// </summary>
        internal void SaveVelocityTrapData()
        {
            _diagnostics.SaveVelocityTrapData();
        }
    }
}
