namespace SelsaNia.Objects.Network
{
    /// <summary>
    /// Each value is written as the leading byte of a packet, so it must fit in a byte and match on
    /// every peer.
    /// </summary>
    public enum PacketType
    {
        FileTransferStarted = 0,
        FileTransferBytes = 1,
        FileTransferFinished = 2,

        TimerStart = 3,
        TimerStartAck = 4,
        TimerAdjust = 5,

        /// <summary>
        /// When a player enters the network session join screen
        /// It requests all player data and other information.
        /// </summary>
        NetLobbyPlayerData = 20,

        /// <summary>
        /// Sent to the host to change client color
        /// </summary>
        NetLobbyChangeColor = 21,

        /// <summary>
        /// A clients send's this message that it as already loaded and
        /// everything that is needed have be sent
        /// </summary>
        NetLoadDoneLoading = 22,

        /// <summary>
        /// Each clients sents a message to the host that it has started the game
        /// and the host should wait before starting.
        /// </summary>
        NetLoadStartGame = 23,
    }
}
