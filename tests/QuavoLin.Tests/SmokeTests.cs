using Xunit;
public class SmokeTests { [Fact] public void Runs() { Assert.True(IXDENIA.Startup.EntryName.Length > 0); } }
