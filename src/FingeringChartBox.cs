/*
 * Holds the per-instrument fingering tables shared by every box, filled once by the static
 * constructor, plus each box's note, renderers and textures. Each table maps a note number,
 * already shifted by the instrument's chart offset, to a string with one character per touch hole.
 * UpdateImage reads it through fingerings, which picks the table for the current instrument.
 * Clarinet, oboe and bassoon characters are remapped through per-hole base indices before indexing
 * holeTextures; other tables use the character's value directly. The two palettes give each note a
 * top color from its audio number.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class FingeringChartBox : Touchable
{
	/***
	 * 
	 * STATIC STUFF IS NOT FOR INDIVIDUAL SCRIPTS
	 * 
	 */
	
	static Dictionary<int,string> recorderFingerings = new Dictionary<int,string>();
	/// <summary>
	/// Piccolo and Flute both resolve to this table.
	/// </summary>
	static Dictionary<int,string> fluteFingerings = new Dictionary<int,string>();
	static Dictionary<int,string> trumpetFingerings = new Dictionary<int, string>();
	/// <summary>
	/// Shared by Clarinet and BassClarinet.
	/// </summary>
	static Dictionary<int, string> clarinetFingerings = new Dictionary<int, string>();
	static Dictionary<int, string> bassoonFingerings = new Dictionary<int, string>();
	static Dictionary<int, string> oboeFingerings = new Dictionary<int, string>();
	static Dictionary<int, string> frenchhornFingerings = new Dictionary<int, string>();
	/// <summary>
	/// Shared by AltoSax, TenorSax and BaritoneSax.
	/// </summary>
	static Dictionary<int, string> saxFingerings = new Dictionary<int, string>();
	/// <summary>
	/// Used for both Baritone and Tuba.
	/// </summary>
	static Dictionary<int, string> baritoneAndTubaFingerings = new Dictionary<int, string>();

	/// <summary>
	/// One base texture index per clarinet hole, 25 in all, matching the 25-character clarinet
	/// strings; hole st draws holeTextures[1 - digit + key[st]].
	/// </summary>
	int[] clarinetMasterKey = new int[] { 
		  4, 14,  6, 0 ,0 ,0,  8,  0, 10, 
		  2,  2,  2, 2 ,0,  20, 18,16, 0, 
		 12,  0,  2, 2,  2,  2,  2 };

	/// <summary>
	/// The oboe counterpart: 17 entries for the 17-character oboe strings, so hole 7 has base 20
	/// and draws 20 for '1' or 21 for '0'.
	/// </summary>
	int[] oboeMasterKey = new int[] { 
		  4,   2, 0, 0 ,0 ,0,  8,  
		 20,  18,16, 0, 0, 12,  0, 
		 20,  16,20 };

	/// <summary>
	/// Resolved on every access, so changing the current instrument changes the table without any
	/// cached state.
	/// </summary>
	public static Dictionary<int,string> fingerings {
		get {
			return FingeringsFor(SingletonScript<BuildMode>.i.currentInstrument);
		}
	}

	/// <summary>
	/// Picks the table through a chain of equality tests, returning at the first match; several
	/// instruments share one table.
	/// </summary>
	public static Dictionary<int,string> FingeringsFor(BuildMode.Instrument i)
	{
				if (i == BuildMode.Instrument.Recorder)
					return recorderFingerings;

				if (i == BuildMode.Instrument.Piccolo)
					return fluteFingerings;

				if (i == BuildMode.Instrument.Flute)
					return fluteFingerings;

				if (i == BuildMode.Instrument.Trumpet)
					return trumpetFingerings;

				if (i == BuildMode.Instrument.Clarinet)
					return clarinetFingerings;
				
				if (i == BuildMode.Instrument.BassClarinet)
					return clarinetFingerings;

				if (i == BuildMode.Instrument.Frenchhorn)
					return frenchhornFingerings;

				if (i == BuildMode.Instrument.AltoSax)
					return saxFingerings;
				
				if (i == BuildMode.Instrument.TenorSax)
					return saxFingerings;
				
				if (i == BuildMode.Instrument.BaritoneSax)
					return saxFingerings;

				if (i == BuildMode.Instrument.Baritone)
					return baritoneAndTubaFingerings;
				
				if (i == BuildMode.Instrument.Tuba)
					return baritoneAndTubaFingerings;

				if (i == BuildMode.Instrument.Oboe)
					return oboeFingerings;

				if (i == BuildMode.Instrument.Bassoon)
					return bassoonFingerings;

				// Any instrument not matched above, Trombone included, gets null; UpdateImage
				// handles trombone in its own branch before any table lookup.
				return null;	

	}

	/// <summary>
	/// Eight colors on a 0–255 scale; UpdateImage indexes them by the note's audio number modulo 8
	/// and divides by 255, so n = 3 gives blue (112, 122, 255), about (0.44, 0.48, 1).
	/// </summary>
	static Color[] colors = new Color[] {
		new Color(225, 108, 127), // red first
		new Color(249, 110, 253), // magenta
		new Color(173, 111, 255), // purple
		new Color(112, 122, 255), // blue
		new Color(112, 219, 255), // light blue
		new Color(163, 254, 115), // green
		new Color(255, 243, 109), // yellow
		new Color(254, 186, 111), // orange
	};

	/// <summary>
	/// Used instead of colors when subdued colors are on; it also has eight entries, stepping down
	/// by 18 from 226 to 100, so a note keeps the same slot in either palette.
	/// </summary>
	static Color[] greyColors = new Color[] {
		new Color(226, 226, 226), // all shades of grey
		new Color(208, 208, 208), // all shades of grey
		new Color(190, 190, 190), // all shades of grey
		new Color(172, 172, 172), // all shades of grey
		new Color(154, 154, 154), // all shades of grey
		new Color(136, 136, 136), // all shades of grey
		new Color(118, 118, 118), // all shades of grey
		new Color(100, 100, 100), // all shades of grey
	};

	/// <summary>
	/// C# runs this once, before the first use of any static member, so every table is filled by
	/// the time any box calls UpdateImage. A later assignment to the same key would overwrite an
	/// earlier one.
	/// </summary>
	static FingeringChartBox()
	{
		/*
		RECORDER
		====
		*/
		recorderFingerings[72] = "00000022";
		// Recorder strings are 8 characters, one per hole, and their digits index holeTextures
		// directly, so a '5' in the first place draws holeTextures[5]; keys run from 72 to 98.
		recorderFingerings[73] = "00000023";
		recorderFingerings[74] = "00000024";
		recorderFingerings[75] = "00000034";
		recorderFingerings[76] = "00000044";
		recorderFingerings[77] = "00000122";
		recorderFingerings[78] = "00001024";
		recorderFingerings[79] = "00001144";
		recorderFingerings[80] = "00010034";
		recorderFingerings[81] = "00011144";
		recorderFingerings[82] = "00100144";
		recorderFingerings[83] = "00111144";
		recorderFingerings[84] = "01011144";
		recorderFingerings[85] = "10011144";
		recorderFingerings[86] = "11011144";
		recorderFingerings[87] = "11000024";
		recorderFingerings[88] = "50000044";
		recorderFingerings[89] = "50000124";
		recorderFingerings[90] = "50001044";
		recorderFingerings[91] = "50001144";
		recorderFingerings[92] = "50010144";
		recorderFingerings[93] = "50011144";
		recorderFingerings[94] = "50010024";
		recorderFingerings[95] = "50010044";
		recorderFingerings[96] = "50110044";
		recorderFingerings[97] = "50100043";
		recorderFingerings[98] = "50100123";

		/*
		FLUTE
		===
		0s are the fourth row
		the digit is the second row
		*/
		fluteFingerings[60] = "000070009::";
		// Flute strings have 11 characters; ':' is the character after '9', so it reads as texture
		// 10, and holeTextures needs at least 11 entries for this table.
		fluteFingerings[61] = "000070009:7";
		fluteFingerings[62] = "00007000977";
		fluteFingerings[63] = "00007000877";
		fluteFingerings[64] = "00007001877";
		fluteFingerings[65] = "00007011877";
		fluteFingerings[66] = "00007110877";
		fluteFingerings[67] = "00007111877";
		fluteFingerings[68] = "00006111877";
		fluteFingerings[69] = "00017111877";
		fluteFingerings[70] = "00117011877";
		fluteFingerings[71] = "00117111877";
		fluteFingerings[72] = "10117111877";
		fluteFingerings[73] = "11117111877";
		fluteFingerings[74] = "01007000977";
		fluteFingerings[75] = "01007000877";
		// Keys 76 to 85 repeat the strings of keys 64 to 73, so those notes draw the same chart.
		fluteFingerings[76] = "00007001877";
		fluteFingerings[77] = "00007011877";
		fluteFingerings[78] = "00007110877";
		fluteFingerings[79] = "00007111877";
		fluteFingerings[80] = "00006111877";
		fluteFingerings[81] = "00017111877";
		fluteFingerings[82] = "00117011877";
		fluteFingerings[83] = "00117111877";
		fluteFingerings[84] = "10117111877";
		fluteFingerings[85] = "11117111877";
		fluteFingerings[86] = "01007111877";
		fluteFingerings[87] = "00006000877";
		fluteFingerings[88] = "00017001877";
		fluteFingerings[89] = "00107011877";
		fluteFingerings[90] = "00107110877";
		fluteFingerings[91] = "00007111877";
		
		/*
		TRUMPET
		===
		0s are "empty", the digit is the valve
		*/
		// starting with the one in common use
		trumpetFingerings[52] = "123";
		// Trumpet strings have three characters, one per valve, and each digit is used as the
		// texture index, so position 0 only ever draws 0 or 1, position 1 draws 0 or 2, and
		// position 2 draws 0 or 3.
		trumpetFingerings[53] = "103";
		trumpetFingerings[54] = "023";
		trumpetFingerings[55] = "120";
		trumpetFingerings[56] = "100";
		trumpetFingerings[57] = "020";
		trumpetFingerings[58] = "000";
		// single valves now rare, but repeat in case of rare usage.
		trumpetFingerings[59] = "123";
		trumpetFingerings[60] = "103";
		trumpetFingerings[61] = "023";
		trumpetFingerings[62] = "120";
		trumpetFingerings[63] = "100";
		trumpetFingerings[64] = "020";
		trumpetFingerings[65] = "000";
		// Now double valves
		trumpetFingerings[66] = "023";
		trumpetFingerings[67] = "120";
		trumpetFingerings[68] = "100";
		trumpetFingerings[69] = "020";
		trumpetFingerings[70] = "000";
		// Triples
		trumpetFingerings[71] = "120";
		trumpetFingerings[72] = "100";
		trumpetFingerings[73] = "020";
		trumpetFingerings[74] = "000";
		// Combinations
		trumpetFingerings[75] = "100";
		trumpetFingerings[76] = "020";
		trumpetFingerings[77] = "000";
		// go back to the beginning for doubles and a triple
		trumpetFingerings[78] = "023";
		trumpetFingerings[79] = "120";
		trumpetFingerings[80] = "100";
		// Repeat the beginning note becase of rare usage
		trumpetFingerings[81] = "020";
		trumpetFingerings[82] = "000";


		/*
		Tuba and Baritone
		*/
		// starting with the one in common use
		baritoneAndTubaFingerings[40] = "123";
		// Same three-valve encoding as the trumpet table, with every key 12 lower: key k here
		// equals trumpet key k + 12 from 40 to 70, and 71 adds one more "000".
		baritoneAndTubaFingerings[41] = "103";
		baritoneAndTubaFingerings[42] = "023";
		baritoneAndTubaFingerings[43] = "120";
		baritoneAndTubaFingerings[44] = "100";
		baritoneAndTubaFingerings[45] = "020";
		baritoneAndTubaFingerings[46] = "000";
		// single valves now rare, but repeat in case of rare usage.
		baritoneAndTubaFingerings[47] = "123";
		baritoneAndTubaFingerings[48] = "103";
		baritoneAndTubaFingerings[49] = "023";
		baritoneAndTubaFingerings[50] = "120";
		baritoneAndTubaFingerings[51] = "100";
		baritoneAndTubaFingerings[52] = "020";
		baritoneAndTubaFingerings[53] = "000";
		// Now double valves
		baritoneAndTubaFingerings[54] = "023";
		baritoneAndTubaFingerings[55] = "120";
		baritoneAndTubaFingerings[56] = "100";
		baritoneAndTubaFingerings[57] = "020";
		baritoneAndTubaFingerings[58] = "000";
		// Triples
		baritoneAndTubaFingerings[59] = "120";
		baritoneAndTubaFingerings[60] = "100";
		baritoneAndTubaFingerings[61] = "020";
		baritoneAndTubaFingerings[62] = "000";
		// Combinations
		baritoneAndTubaFingerings[63] = "100";
		baritoneAndTubaFingerings[64] = "020";
		baritoneAndTubaFingerings[65] = "000";
		// go back to the beginning for doubles and a triple
		baritoneAndTubaFingerings[66] = "023";
		baritoneAndTubaFingerings[67] = "120";
		baritoneAndTubaFingerings[68] = "100";
		// Add Combos back
		baritoneAndTubaFingerings[69] = "020";
		baritoneAndTubaFingerings[70] = "000";
		// Repeat a last note for rare purposes
		baritoneAndTubaFingerings[71] = "000";

		/*
		Clarinet
		*/
		clarinetFingerings[49] = "0001110100000110010100001";
		// Clarinet strings have 25 characters, one per hole and per clarinetMasterKey entry; hole
		// 0, with base 4, draws texture 4 for '1' and 5 for '0'.
		clarinetFingerings[50] = "0001110100000110010100010";
		clarinetFingerings[51] = "0001110100000100010100010";
		clarinetFingerings[52] = "0001110100000100110100010";
		clarinetFingerings[53] = "0001110100000100010100000";
		clarinetFingerings[54] = "0001110100000100010101000";
		clarinetFingerings[55] = "0001110100000100010000000";
		clarinetFingerings[56] = "0001110100000100000000000";
		clarinetFingerings[57] = "0001110100000000010000000";
		clarinetFingerings[58] = "0001110100000000000000000";
		clarinetFingerings[59] = "0001110110000000000000000";
		clarinetFingerings[60] = "0001110000000000000000000";
		clarinetFingerings[61] = "0001110000001000000000000";
		clarinetFingerings[62] = "0001100000000000000000000";
		clarinetFingerings[63] = "0001000000000000000000000";
		clarinetFingerings[64] = "0000100000000000000000000";
		clarinetFingerings[65] = "0000000000000000000000000";
		clarinetFingerings[66] = "0010000000000000000000000";
		clarinetFingerings[67] = "0100000000000000000000000";
		clarinetFingerings[68] = "1100000000000000000000000";
		// Keys 69 to 82 repeat keys 50 to 63 with the first character changed to '1'.
		clarinetFingerings[69] = "1001110100000110010100010";
		clarinetFingerings[70] = "1001110100000100010100010";
		clarinetFingerings[71] = "1001110100000100110100010";
		clarinetFingerings[72] = "1001110100000100010100000";
		clarinetFingerings[73] = "1001110100000100010101000";
		clarinetFingerings[74] = "1001110100000100010000000";
		clarinetFingerings[75] = "1001110100000100000000000";
		clarinetFingerings[76] = "1001110100000000010000000";
		clarinetFingerings[77] = "1001110100000000000000000";
		clarinetFingerings[78] = "1001110110000000000000000";
		clarinetFingerings[79] = "1001110000000000000000000";
		clarinetFingerings[80] = "1001110000001000000000000";
		clarinetFingerings[81] = "1001100000000000000000000";
		clarinetFingerings[82] = "1001000000000000000000000";
		clarinetFingerings[83] = "1001010100000100010000000";
		clarinetFingerings[84] = "1001010100000100000001000";
		clarinetFingerings[85] = "1001010100000000010001000";
		clarinetFingerings[86] = "1001010100000000000001000";
		clarinetFingerings[87] = "1001010110000000000001000";

		/*
		Bassoon
		*/
		bassoonFingerings[34] = "111100000101100011010010010";
		// Bassoon strings have 27 characters; remapped as 1 - digit + 2·st, the last hole reads
		// texture 52 or 53, so holeTextures needs at least 54 entries here.
		bassoonFingerings[35] = "111000000101100011010010010";
		bassoonFingerings[36] = "110000000101100011010010010";
		bassoonFingerings[37] = "110000000101101011010010010";
		bassoonFingerings[38] = "100000000101100011010010010";
		bassoonFingerings[39] = "100000000101110011010010010";
		bassoonFingerings[40] = "000000000101100011010010010";
		bassoonFingerings[41] = "000000001101100011010010000";
		bassoonFingerings[42] = "000000001101100011010000100";
		bassoonFingerings[43] = "000000001101100011010000000";
		bassoonFingerings[44] = "000000001101100011010100000";
		bassoonFingerings[45] = "000000001101100011000000000";
		bassoonFingerings[46] = "000000001101100011000000001";
		bassoonFingerings[47] = "000000001101100010000000000";
		bassoonFingerings[48] = "000000001101100000000000000";
		bassoonFingerings[49] = "100000011101100000000000000";
		bassoonFingerings[50] = "000000001101000000000000000";
		bassoonFingerings[51] = "000000001100100000000000000";
		bassoonFingerings[52] = "000000001100000000000000000";
		bassoonFingerings[53] = "000000001000000000000000000";
		bassoonFingerings[54] = "000000001001100011010000100";
		bassoonFingerings[55] = "000000001001110011010000000";
		bassoonFingerings[56] = "000000001001100011010100000";
		bassoonFingerings[57] = "000000000101100011000000000";
		bassoonFingerings[58] = "000000000101100011000000001";
		bassoonFingerings[59] = "000000000101100010000000000";
		bassoonFingerings[60] = "000000000101100000000000000";
		bassoonFingerings[61] = "100000010101100000000000000";
		bassoonFingerings[62] = "000000000101000000000000000";
		bassoonFingerings[63] = "000000000101000011010000000";
		bassoonFingerings[64] = "000000000100110011010000000";
		bassoonFingerings[65] = "000000000100110011000000000";
		bassoonFingerings[66] = "000000000001110011000010000";
		bassoonFingerings[67] = "000000001001110010000010000";
		bassoonFingerings[68] = "000000001001110000010000000";
		bassoonFingerings[69] = "000000110101110000010000000";
		bassoonFingerings[70] = "000000110101110011000010000";
		bassoonFingerings[71] = "000000100101010000000000000";
		bassoonFingerings[72] = "000001000100010011000010001";

		/*
		Oboe
		*/
		oboeFingerings[58] = "00101100011101100";
		// Oboe strings have 17 characters, matched one to one with oboeMasterKey.
		oboeFingerings[59] = "00101100101101100";
		oboeFingerings[60] = "00101100001101100";
		oboeFingerings[61] = "00101100001101010";
		oboeFingerings[62] = "00101100001101000";
		oboeFingerings[63] = "00101100001101001";
		oboeFingerings[64] = "00101100001100000";
		oboeFingerings[65] = "00101100001110000";
		oboeFingerings[66] = "00101100001000000";
		oboeFingerings[67] = "00101100000000000";
		oboeFingerings[68] = "00101110000000000";
		oboeFingerings[69] = "00101000000000000";
		oboeFingerings[70] = "00101000001000000";
		oboeFingerings[71] = "00100000000000000";
		oboeFingerings[72] = "00100000001000000";
		oboeFingerings[73] = "00011100001101010";
		oboeFingerings[74] = "00011100001101000";
		oboeFingerings[75] = "00011100001101001";
		oboeFingerings[76] = "10101100001100000";
		oboeFingerings[77] = "10101100001110000";
		oboeFingerings[78] = "10101100001000000";
		oboeFingerings[79] = "10101100000000000";
		oboeFingerings[80] = "10101110000000000";
		oboeFingerings[81] = "01101000000000000";
		oboeFingerings[82] = "01101000001000000";
		oboeFingerings[83] = "01100000000000000";
		oboeFingerings[84] = "01100000001000000";
		oboeFingerings[85] = "00001100001000100";
		oboeFingerings[86] = "00011100000000100";

		/*
		frenchhorn
		*/	
		frenchhornFingerings[46] = "1000005";
		// Seven characters whose digits, 0 to 5, are used directly as texture indices; keys 46 and
		// 70 hold the same string.
		frenchhornFingerings[47] = "0201234";
		frenchhornFingerings[48] = "0001034";
		frenchhornFingerings[49] = "0230234";
		frenchhornFingerings[50] = "1201204";
		frenchhornFingerings[51] = "1001004";
		frenchhornFingerings[52] = "0200204";
		frenchhornFingerings[53] = "0000004";
		frenchhornFingerings[54] = "1200234";
		frenchhornFingerings[55] = "1001204";
		frenchhornFingerings[56] = "0201004";
		frenchhornFingerings[57] = "0000204";
		frenchhornFingerings[58] = "1000004";
		frenchhornFingerings[59] = "0201204";
		frenchhornFingerings[60] = "0001004";
		frenchhornFingerings[61] = "0230235";
		frenchhornFingerings[62] = "1201205";
		frenchhornFingerings[63] = "1001005";
		frenchhornFingerings[64] = "0200205";
		frenchhornFingerings[65] = "0000005";
		frenchhornFingerings[66] = "0200235";
		frenchhornFingerings[67] = "0001205";
		frenchhornFingerings[68] = "0201005";
		frenchhornFingerings[69] = "0000205";
		frenchhornFingerings[70] = "1000005";
		frenchhornFingerings[71] = "0200205";
		frenchhornFingerings[72] = "0000005";
		frenchhornFingerings[73] = "0230235";
		frenchhornFingerings[74] = "1201205";
		frenchhornFingerings[75] = "1001005";
		frenchhornFingerings[76] = "0200205";
		frenchhornFingerings[77] = "0000005";

		/*
		Sax 49 to 80
		*/
		saxFingerings[49] = "3222222000000:<";
		// Sax strings have 15 characters read directly, and the characters past '9' extend the
		// range: ';' is 11, '<' 12, '=' 13 and '>' 14, so holeTextures needs at least 15 entries.
		saxFingerings[50] = "3222222000000;<";
		saxFingerings[51] = "32222220000000<";
		saxFingerings[52] = "32222220000009<";
		saxFingerings[53] = "32222220000000>";

		saxFingerings[54] = "32222220000000=";
		saxFingerings[55] = "32222210000000>";
		saxFingerings[56] = "32222110000000>";

		saxFingerings[57] = "32221210000000>";

		saxFingerings[58] = "32221110000000>";
		saxFingerings[59] = "32221110000008>";

		saxFingerings[60] = "32211110000000>";
		saxFingerings[61] = "32211110005560>";

		saxFingerings[62] = "32111110000000>";
		saxFingerings[63] = "31211110000000>";
		saxFingerings[64] = "31111110000000>";
		// From 65 on, the first character becomes '4' and strings largely repeat those twelve keys
		// lower; 66 differs from 54 only in that character.
		saxFingerings[65] = "42222220000000>";

		saxFingerings[66] = "42222220000000=";
		saxFingerings[67] = "42222210000000>";
		saxFingerings[68] = "42222110000000>";
		saxFingerings[69] = "42221210000000>";

		saxFingerings[70] = "42221110000000>";
		saxFingerings[71] = "42221110000008>";

		saxFingerings[72] = "42211110000000>";
		saxFingerings[73] = "42211110005560>";

		saxFingerings[74] = "42111110000000>";
		saxFingerings[75] = "41211110005650>";

		saxFingerings[76] = "41111110000000>";
		saxFingerings[77] = "41111115650000>";
		saxFingerings[78] = "41111116650000>";
		saxFingerings[79] = "41111116656550>";
		saxFingerings[80] = "41111116666550>";



	}

	/// <summary>
	/// Every layout and drawing step reads this; ChartWidth falls back to a width of 2 when it is
	/// null.
	/// </summary>
	public SongParser.Note note;
	/// <summary>
	/// Set by UpdateImageTo to the inner white quad, whose color UpdateImage assigns.
	/// </summary>
	public Renderer colorableRenderer;
	/// <summary>
	/// Set by UpdateImageTo to the black outer quad, which the gold-bar animation scales and
	/// SetHighlightColor tints.
	/// </summary>
	public Renderer outlineRenderer;
	public TextMesh text;
	/// <summary>
	/// Indexed in step with the fingering string's characters, so it must not be longer than any
	/// string in use.
	/// </summary>
	public Renderer[] touchHoles;
	/// <summary>
	/// Indexed by raw digit values, by the remapped clarinet, oboe and bassoon indices, and by the
	/// trombone value v.
	/// </summary>
	public Texture[] holeTextures;

	/// <summary>
	/// HighlightableQuad gives the white material to the inner quad and the black one to the outer
	/// quad.
	/// </summary>
	public Material whiteMaterial;
	public Material blackMaterial;

}
