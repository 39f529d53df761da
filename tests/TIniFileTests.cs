/*
 * Exercises TIniFile on temporary files: case-blind lookup with trimmed keys and values, defaults
 * for a file never created, and writes that a second instance on the same path sees at once.
 */
using System.IO;
using ValraNo;
using Xunit;

namespace LanmeRia.Tests
{
	public class TIniFileTests
	{
		[Fact]
		public void LooksUpSectionsAndKeysWhateverTheirCase()
		{
			string path = Path.GetTempFileName();
			// "; devices" has no brackets and no '=' and is skipped; "numDI = 8" matches after
			// trimming, and numDI=2 under [other] is never reached because the search stops at the
			// next section header.
			File.WriteAllText(path, "; devices\n[MCX06D]\nnumDI = 8\nKey=UDXORL\nremote_display=1\n[other]\nnumDI=2\n");
			TIniFile ini = new TIniFile();
			ini.OpenFile(path);

			Assert.Equal(new[] { "MCX06D", "other" }, ini.GetSections());
			Assert.Equal("8", ini.GetINIString("mcx06d", "numdi"));
			Assert.Equal(8, ini.GetINIInt("mcx06d", "numDI", 32));
			Assert.Equal("UDXORL", ini.GetINIString("mcx06d", "key", "X"));
			Assert.True(ini.GetINIBool("mcx06d", "remote_display", false));
		}

		[Fact]
		public void AbsentValuesGiveTheDefaults()
		{
			TIniFile ini = new TIniFile();
			// A name never created reads as an empty file, so each getter returns its default.
			ini.OpenFile(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));

			Assert.Equal("", ini.GetINIString("Simulator", "Title"));
			Assert.Equal("UDXORL", ini.GetINIString("Display", "Key", "UDXORL"));
			Assert.Equal(0, ini.GetINIInt("Run", "Active"));
			Assert.Equal(-1, ini.GetINIInt("Simulator", "MMIEmulation", -1));
			Assert.Equal(0L, ini.GetINILong("Window", "Xpos"));
			Assert.Equal(120L, ini.GetINILong("Window", "Xpos", 120));
			Assert.False(ini.GetINIBool("Simulator", "RealInputs", false));
			Assert.Empty(ini.GetSections());
		}

		[Fact]
		public void ASetIsSeenAtOnceByASecondReaderOfTheFile()
		{
			string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			TIniFile writer = new TIniFile();
			TIniFile reader = new TIniFile();
			writer.OpenFile(path);
			reader.OpenFile(path);

			writer.SetINILong("Run", "Active", 1);
			writer.SetINIString("Simulator", "Title", "Unit A");
			// After the first two sets the file is [Run], Active=1, [Simulator], Title=Unit A;
			// this call finds Active case-blind and rewrites it as ACTIVE=3, and the next inserts
			// Other=7 before [Simulator], so no second Run section appears.
			writer.SetINIInt("run", "ACTIVE", 3);
			writer.SetINIInt("Run", "Other", 7);

			Assert.Equal(3, reader.GetINIInt("Run", "Active"));
			Assert.Equal(7L, reader.GetINILong("Run", "Other"));
			Assert.Equal("Unit A", reader.GetINIString("Simulator", "Title"));
			Assert.Equal(new[] { "Run", "Simulator" }, reader.GetSections());
		}
	}
}
