/*
 * Holds one displayed item: its kind, its text and the chat message behind it, all set by the
 * constructor.
 */
namespace ECGSmartTrainer
{
    class ChatViewItem
    {
        public ChatViewItemType ItemType { get; set; }

		public ChatMessage Message { get; set; }

		public string Content { get; set; }

		public ChatViewItem(ChatViewItemType itemType, string content, ChatMessage message)
		{
            ItemType = itemType;
            Message = message;
			Content = content;
		}
    }
}
