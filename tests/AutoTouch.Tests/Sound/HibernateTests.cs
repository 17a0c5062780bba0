using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using Xunit;

namespace AutoTouch.Tests.Sound
{
	/// <summary>
	/// Hibernate in the system menu runs MainScreen.OnHibernate: the token calls (advapi32
	/// stand-in) and then SetSystemPowerState (kernel32 stand-in, reached through the dllmap in
	/// AutoTouch.exe.config), which reports the request on the process's stderr. OnHibernate
	/// uses no instance state, so it runs on an unconstructed MainScreen.
	/// </summary>
	public class HibernateTests
	{
		[DllImport("libc")] private static extern int open(string path, int flags, int mode);
		[DllImport("libc")] private static extern int dup(int fd);
		[DllImport("libc")] private static extern int dup2(int fd, int fd2);
		[DllImport("libc")] private static extern int close(int fd);

		[Fact]
		public void HibernateReachesThePowerCall()
		{
			MainScreen screen = (MainScreen) FormatterServices.GetUninitializedObject(typeof(MainScreen));
			System.GC.SuppressFinalize(screen);
			MethodInfo hibernate = typeof(MainScreen).GetMethod("OnHibernate", BindingFlags.Instance | BindingFlags.NonPublic);
			string file = Path.GetTempFileName();
			int saved = dup(2);
			int target = open(file, 0x241 /* O_WRONLY|O_CREAT|O_TRUNC */, 0x180);
			try
			{
				dup2(target, 2);
				hibernate.Invoke(screen, null);
			}
			finally
			{
				dup2(saved, 2);
				close(saved);
				close(target);
			}
			string reported = File.ReadAllText(file);
			File.Delete(file);
			Assert.Contains("SetSystemPowerState: hibernate requested (forced)", reported);
		}
	}
}
