namespace ObdaLor.Protocol.WebSocket
{
    /// <summary>
    /// One message received from a terminal: DataFormat 1 is text, 2 binary.
    /// </summary>
    public class WebSocketDataModel
    {
        public WebSocketDataModel(int dataFormat, string text, byte[] textB)
        {
            DataFormat = dataFormat;
            Text = text;
            TextB = textB;
        }

        public int DataFormat { get; }

        public string Text { get; }

        public byte[] TextB { get; }
    }
}
