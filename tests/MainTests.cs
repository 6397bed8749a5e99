using System.Reflection;
using Xunit;

namespace Project1.Tests
{
	public class MainTests
	{
		private static object Field(object o, string name)
		{
			return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
		}

		[Fact]
		public void StartListsTheSampleModule()
		{
			using (Main form = new Main())
			{
				Main.zap[] mas = (Main.zap[]) Field(form, "mas");
				Assert.Equal("Физика", mas[1].name);
				Assert.Equal("M", mas[1].type);
			}
		}
	}
}
