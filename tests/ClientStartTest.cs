// Job 1: the client's exe, run in an application domain of its own (its end closes the log and stops
// the network manager), shows the first screen and ends when that screen is closed.
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Garrevik.Handy.Gui;
using Xunit;

[Collection("Scripts")]
public class ClientStartTest
{
	// Runs in the client's domain: once the first screen is up, reads its title and closes it on its thread.
	static void CloseFirstScreen()
	{
		HandyForm f = HandyFrame.getInstance().getCurrentForm();
		if (f == null || !f.IsHandleCreated || !f.Visible || AppDomain.CurrentDomain.GetData("closing") != null)
			return;
		AppDomain.CurrentDomain.SetData("closing", true);
		f.BeginInvoke((MethodInvoker)delegate
		{
			AppDomain.CurrentDomain.SetData("title", f.getControl("title").Text);
			f.Close();
		});
	}

	[Fact]
	public void ClientShowsTheFirstScreenAndEndsWhenItIsClosed()
	{
		string dir = Path.GetDirectoryName(new Uri(typeof(ClientStartTest).Assembly.CodeBase).LocalPath);
		AppDomain domain = AppDomain.CreateDomain("client", null, new AppDomainSetup { ApplicationBase = dir });
		Exception err = null;
		Thread main = new Thread(() => { try { domain.ExecuteAssembly(Path.Combine(dir, "GarrevikHandyClient.exe")); } catch (Exception e) { err = e; } });
		main.SetApartmentState(ApartmentState.STA);
		main.IsBackground = true;
		main.Start();
		bool ended = false;
		try
		{
			for (int i = 0; i < 300 && domain.GetData("title") == null && main.IsAlive; i++)
			{
				Thread.Sleep(100);
				domain.DoCallBack(CloseFirstScreen);
			}
			Assert.Null(err);
			Assert.Equal("Банк-Клиент", domain.GetData("title"));
			Assert.True(ended = main.Join(30000), "the client did not end");
		}
		finally
		{
			if (!ended)
				new Thread(() => AppDomain.Unload(domain)) { IsBackground = true }.Start();
		}
	}
}
