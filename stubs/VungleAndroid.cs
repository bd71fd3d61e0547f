// Stand-in for the Vungle ad service's plug-in: no ad network is reached; each call prints what it would do.
public static class VungleAndroid
{
	public static void init(string appId) { System.Console.WriteLine("ads: init " + appId); }
	public static void playAd(bool incentivized, string user) { System.Console.WriteLine("ads: plays an ad"); }
}
