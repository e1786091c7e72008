public static class Platform {
	public static void FlurryLog_FinishGuide()
	{
		FlurryAgent.LogEvent("FinishGuide");
	}
}
