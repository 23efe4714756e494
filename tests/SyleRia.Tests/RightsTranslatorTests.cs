/*
 * Checks that RightsTranslator.Translate names access-mask bits per object class, joined by " | "
 * from the lowest bit up.
 */
using SyleRia.Security;
using Xunit;
using ObjectClass = SyleRia.Security.RightsTranslator.ObjectClass;

namespace SyleRia.Tests
{
	public class RightsTranslatorTests
	{
		[Fact]
		public void NamesSpecificStandardAndGenericBitsLowestFirst()
		{
			// The set bits 0x1, 0x20, 0x100000 and 0x80000000 come out in ascending order.
			Assert.Equal("FILE_READ_DATA | FILE_EXECUTE | SYNCHRONIZE | GENERIC_READ", RightsTranslator.Translate(0x80100021, ObjectClass.Files));
		}

		[Fact]
		public void LowBitsAreReadByClass()
		{
			// The same mask 0x18 is named differently for each class.
			Assert.Equal("TOKEN_QUERY | TOKEN_QUERY_SOURCE", RightsTranslator.Translate(0x18, ObjectClass.AccessTokens));
			Assert.Equal("PROCESS_VM_OPERATION | PROCESS_VM_READ", RightsTranslator.Translate(0x18, ObjectClass.Processes));
		}

		[Fact]
		public void UnnamedBitsAreHexAndNoBitsAreEmpty()
		{
			// Bits with no name for the class are printed as eight-digit hexadecimal.
			Assert.Equal("THREAD_TERMINATE | 0x00000004 | 0x00000400 | 0x00200000", RightsTranslator.Translate(0x200405, ObjectClass.Threads));
			Assert.Equal("", RightsTranslator.Translate(0, ObjectClass.RegistryKeys));
		}
	}
}
