/*
 * Data carrier for MessagingCenter messages: a title, long task ID, any result object and a
 * received flag.
 */
namespace DranoZo.ServiceMessages
{
    public class IntentMessage
	{
		public IntentMessage()
		{
		}

        public string Title { get; set; }

        public long LongRunningTaskId { get; set; }

        public object Result { get; set; }

        public bool IsMessageRecived { get; set; }

    }
}
