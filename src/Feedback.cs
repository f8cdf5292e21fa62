/// <summary>
/// Feedback kinds as the backend numbers them; AzureServiceManager.CreateFeedback sends the number.
/// </summary>
public static class Feedback
{
	public static class FeedbackType
	{
		public const int Rate = 0;
		public const int Bug = 1;
		public const int Suggestions = 2;
	}
}
