/*
 * Serves a fixed set of numbered texts, decoding each one lazily from one shared UTF-8 byte
 * buffer. Each CachedTextN accessor pairs slot N of CachedStrings with a hard-coded byte offset
 * and byte length into EncodedBytes. On the first call the slot is null, so LoadText decodes that
 * byte range, stores the result in the slot and returns it; later calls return the stored string
 * without decoding again. The ranges are laid end to end in index order, each offset being the
 * previous offset plus the previous length, so together they cover bytes 0 through 8204. Both
 * arrays must be assigned before any accessor runs.
 */
#pragma warning disable IDE1006
#pragma warning disable CS0162

using System.Runtime.InteropServices;
using System.Text;

namespace Resources;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal partial class StringTable
{
  /// <summary>
  /// Holds the UTF-8 bytes of every text joined in index order, with no separators or terminators;
  /// the boundaries exist only as the offset and length pairs written into the accessors. It must
  /// be non-null and at least 8205 bytes long, because the last range (CachedText353) is offset
  /// 8197 plus length 8. A shorter array makes GetString throw ArgumentOutOfRangeException for any
  /// range that runs past its end, and a null array makes every first call throw.
  /// </summary>
  internal static byte[] EncodedBytes;
  /// <summary>
  /// Memo slots indexed by accessor number, where null means not yet decoded. It needs at least 354
  /// elements (indexes 0 to 353), or the higher accessors throw IndexOutOfRangeException. Slots
  /// must start out null: any non-null value already in a slot is returned as it is, and that
  /// slot's bytes are never read. Only LoadText writes to it.
  /// </summary>
  internal static string[] CachedStrings;

  /// <summary>
  /// Decode-and-store step shared by every accessor. The index picks the cache slot, and offset and
  /// length pick the byte range, with length counted in bytes, not characters. Callers only reach
  /// it when the slot is null, so it never checks the slot itself and always overwrites it.
  /// </summary>
  private static string LoadText(int index, int offset, int length)
  {
    // Decodes exactly length bytes starting at offset. Because UTF-8 uses one to four bytes per
    // character, the string can be shorter than length; for example, a two-byte sequence becomes
    // one char. The default UTF8 decoder replaces invalid or cut-off sequences with U+FFFD instead
    // of throwing, and a length of 0 gives an empty string. If this call throws, the slot stays
    // null, so the next call to the same accessor tries again.
    var text = Encoding.UTF8.GetString(EncodedBytes, offset, length);
    // Stores the result before returning, so the next call to the same accessor finds a non-null
    // slot and skips decoding. There is no lock. Two threads that call the same accessor at once
    // may both decode and both write, which leaves one of two strings decoded from the same byte
    // range in the slot.
    CachedStrings[index] = text;
    // Returns the instance that was just cached, so the first caller and every later caller of
    // this accessor get the same string object, unless a concurrent first call replaced it.
    return text;
  }

  /// <summary>
  /// Covers bytes 0 to 47. The next range therefore begins at 0 + 48 = 48, which is the offset
  /// CachedText1 uses.
  /// </summary>
  public static string CachedText0()
  {
    // The null-coalescing operator returns the slot when it is set and calls LoadText only when
    // the slot is null. The same index, 0, is passed both to the slot lookup and to LoadText; if
    // the two numbers ever differed, the result would be stored in another slot and this accessor
    // would decode on every call.
    return CachedStrings[0] ?? LoadText(0, 0, 48);
  }

  public static string CachedText1()
  {
    // Offset 48 comes from CachedText0 (0 + 48), and its 20 bytes end at 67, just before 68, where
    // CachedText2 starts. Every accessor is chained this way, so changing one length means
    // shifting every later offset by the same amount.
    return CachedStrings[1] ?? LoadText(1, 48, 20);
  }

  public static string CachedText2()
  {
    return CachedStrings[2] ?? LoadText(2, 68, 12);
  }

  public static string CachedText3()
  {
    return CachedStrings[3] ?? LoadText(3, 80, 22);
  }

  public static string CachedText4()
  {
    // Bytes 102 to 144; 102 + 43 = 145, which is where CachedText5 begins.
    return CachedStrings[4] ?? LoadText(4, 102, 43);
  }

  public static string CachedText5()
  {
    return CachedStrings[5] ?? LoadText(5, 145, 30);
  }

  public static string CachedText6()
  {
    return CachedStrings[6] ?? LoadText(6, 175, 8);
  }

  public static string CachedText7()
  {
    // A 3-byte range at 183. After the first call, the stored string is returned even if
    // EncodedBytes is later replaced, because the slot check comes before any read of the buffer.
    return CachedStrings[7] ?? LoadText(7, 183, 3);
  }

  public static string CachedText8()
  {
    return CachedStrings[8] ?? LoadText(8, 186, 25);
  }

  public static string CachedText9()
  {
    return CachedStrings[9] ?? LoadText(9, 211, 28);
  }

  public static string CachedText10()
  {
    return CachedStrings[10] ?? LoadText(10, 239, 20);
  }

  public static string CachedText11()
  {
    return CachedStrings[11] ?? LoadText(11, 259, 22);
  }

  public static string CachedText12()
  {
    // Range 281 to 287 (7 bytes); the next offset, 288, matches 281 + 7.
    return CachedStrings[12] ?? LoadText(12, 281, 7);
  }

  public static string CachedText13()
  {
    return CachedStrings[13] ?? LoadText(13, 288, 14);
  }

  public static string CachedText14()
  {
    return CachedStrings[14] ?? LoadText(14, 302, 24);
  }

  public static string CachedText15()
  {
    return CachedStrings[15] ?? LoadText(15, 326, 17);
  }

  public static string CachedText16()
  {
    return CachedStrings[16] ?? LoadText(16, 343, 14);
  }

  public static string CachedText17()
  {
    return CachedStrings[17] ?? LoadText(17, 357, 17);
  }

  public static string CachedText18()
  {
    return CachedStrings[18] ?? LoadText(18, 374, 22);
  }

  public static string CachedText19()
  {
    // 43 bytes from 396 end at 438, so CachedText20 starts at 439.
    return CachedStrings[19] ?? LoadText(19, 396, 43);
  }

  public static string CachedText20()
  {
    return CachedStrings[20] ?? LoadText(20, 439, 24);
  }

  public static string CachedText21()
  {
    return CachedStrings[21] ?? LoadText(21, 463, 9);
  }

  public static string CachedText22()
  {
    return CachedStrings[22] ?? LoadText(22, 472, 25);
  }

  public static string CachedText23()
  {
    return CachedStrings[23] ?? LoadText(23, 497, 37);
  }

  public static string CachedText24()
  {
    return CachedStrings[24] ?? LoadText(24, 534, 13);
  }

  public static string CachedText25()
  {
    return CachedStrings[25] ?? LoadText(25, 547, 41);
  }

  public static string CachedText26()
  {
    // 76 bytes from 588; 588 + 76 = 664, the offset of CachedText27.
    return CachedStrings[26] ?? LoadText(26, 588, 76);
  }

  public static string CachedText27()
  {
    return CachedStrings[27] ?? LoadText(27, 664, 59);
  }

  public static string CachedText28()
  {
    return CachedStrings[28] ?? LoadText(28, 723, 42);
  }

  public static string CachedText29()
  {
    return CachedStrings[29] ?? LoadText(29, 765, 39);
  }

  public static string CachedText30()
  {
    return CachedStrings[30] ?? LoadText(30, 804, 75);
  }

  public static string CachedText31()
  {
    return CachedStrings[31] ?? LoadText(31, 879, 76);
  }

  public static string CachedText32()
  {
    // A 279-byte range from 955 that ends at 1233, so CachedText33 starts at 1234. The decoded
    // string has at most 279 chars, and fewer when multi-byte sequences are present.
    return CachedStrings[32] ?? LoadText(32, 955, 279);
  }

  public static string CachedText33()
  {
    return CachedStrings[33] ?? LoadText(33, 1234, 11);
  }

  public static string CachedText34()
  {
    // 1245 + 110 = 1355, the offset CachedText35 starts from.
    return CachedStrings[34] ?? LoadText(34, 1245, 110);
  }

  public static string CachedText35()
  {
    return CachedStrings[35] ?? LoadText(35, 1355, 15);
  }

  public static string CachedText36()
  {
    return CachedStrings[36] ?? LoadText(36, 1370, 20);
  }

  public static string CachedText37()
  {
    return CachedStrings[37] ?? LoadText(37, 1390, 6);
  }

  public static string CachedText38()
  {
    return CachedStrings[38] ?? LoadText(38, 1396, 10);
  }

  public static string CachedText39()
  {
    return CachedStrings[39] ?? LoadText(39, 1406, 22);
  }

  public static string CachedText40()
  {
    return CachedStrings[40] ?? LoadText(40, 1428, 22);
  }

  public static string CachedText41()
  {
    return CachedStrings[41] ?? LoadText(41, 1450, 27);
  }

  public static string CachedText42()
  {
    return CachedStrings[42] ?? LoadText(42, 1477, 66);
  }

  public static string CachedText43()
  {
    // 122 bytes from 1543 end at 1664; CachedText44 follows at 1665.
    return CachedStrings[43] ?? LoadText(43, 1543, 122);
  }

  public static string CachedText44()
  {
    return CachedStrings[44] ?? LoadText(44, 1665, 65);
  }

  public static string CachedText45()
  {
    return CachedStrings[45] ?? LoadText(45, 1730, 68);
  }

  public static string CachedText46()
  {
    return CachedStrings[46] ?? LoadText(46, 1798, 36);
  }

  public static string CachedText47()
  {
    return CachedStrings[47] ?? LoadText(47, 1834, 37);
  }

  public static string CachedText48()
  {
    return CachedStrings[48] ?? LoadText(48, 1871, 61);
  }

  public static string CachedText49()
  {
    return CachedStrings[49] ?? LoadText(49, 1932, 15);
  }

  public static string CachedText50()
  {
    return CachedStrings[50] ?? LoadText(50, 1947, 4);
  }

  public static string CachedText51()
  {
    return CachedStrings[51] ?? LoadText(51, 1951, 11);
  }

  public static string CachedText52()
  {
    return CachedStrings[52] ?? LoadText(52, 1962, 5);
  }

  public static string CachedText53()
  {
    // A 2-byte range at 1967. It decodes to two chars if both bytes are ASCII, or to one char if
    // they form a single two-byte sequence.
    return CachedStrings[53] ?? LoadText(53, 1967, 2);
  }

  public static string CachedText54()
  {
    // Another 2-byte range, directly after CachedText53: 1967 + 2 = 1969, and 1969 + 2 = 1971 for
    // CachedText55.
    return CachedStrings[54] ?? LoadText(54, 1969, 2);
  }

  public static string CachedText55()
  {
    return CachedStrings[55] ?? LoadText(55, 1971, 11);
  }

  public static string CachedText56()
  {
    return CachedStrings[56] ?? LoadText(56, 1982, 2);
  }

  public static string CachedText57()
  {
    return CachedStrings[57] ?? LoadText(57, 1984, 2);
  }

  public static string CachedText58()
  {
    return CachedStrings[58] ?? LoadText(58, 1986, 8);
  }

  public static string CachedText59()
  {
    return CachedStrings[59] ?? LoadText(59, 1994, 4);
  }

  public static string CachedText60()
  {
    // 1998 + 61 = 2059, the offset of CachedText61.
    return CachedStrings[60] ?? LoadText(60, 1998, 61);
  }

  public static string CachedText61()
  {
    return CachedStrings[61] ?? LoadText(61, 2059, 66);
  }

  public static string CachedText62()
  {
    return CachedStrings[62] ?? LoadText(62, 2125, 15);
  }

  public static string CachedText63()
  {
    // The largest range in the table, 1373 bytes from offset 2140, ending at byte 3512. 2140 +
    // 1373 = 3513, which is CachedText64's offset.
    return CachedStrings[63] ?? LoadText(63, 2140, 1373);
  }

  public static string CachedText64()
  {
    return CachedStrings[64] ?? LoadText(64, 3513, 27);
  }

  public static string CachedText65()
  {
    return CachedStrings[65] ?? LoadText(65, 3540, 21);
  }

  public static string CachedText66()
  {
    // Length 0: GetString returns an empty string, which is non-null, so it is stored and later
    // calls take the cached branch as usual. Because this range consumes no bytes, CachedText67
    // starts at the same offset, 3561.
    return CachedStrings[66] ?? LoadText(66, 3561, 0);
  }

  public static string CachedText67()
  {
    // Shares offset 3561 with CachedText66 and reads the single byte there. One byte gives a
    // one-char string: the character itself if it is ASCII, or U+FFFD if the byte is not a
    // complete sequence on its own.
    return CachedStrings[67] ?? LoadText(67, 3561, 1);
  }

  public static string CachedText68()
  {
    return CachedStrings[68] ?? LoadText(68, 3562, 3);
  }

  public static string CachedText69()
  {
    return CachedStrings[69] ?? LoadText(69, 3565, 11);
  }

  public static string CachedText70()
  {
    // Another one-byte range. CachedText69 (3565 + 11) leads to 3576, and 3576 + 1 leads to 3577
    // for CachedText71.
    return CachedStrings[70] ?? LoadText(70, 3576, 1);
  }

  public static string CachedText71()
  {
    return CachedStrings[71] ?? LoadText(71, 3577, 14);
  }

  public static string CachedText72()
  {
    return CachedStrings[72] ?? LoadText(72, 3591, 2);
  }

  public static string CachedText73()
  {
    return CachedStrings[73] ?? LoadText(73, 3593, 1);
  }

  public static string CachedText74()
  {
    return CachedStrings[74] ?? LoadText(74, 3594, 3);
  }

  public static string CachedText75()
  {
    return CachedStrings[75] ?? LoadText(75, 3597, 2);
  }

  public static string CachedText76()
  {
    return CachedStrings[76] ?? LoadText(76, 3599, 5);
  }

  public static string CachedText77()
  {
    // 3604 + 37 = 3641, where CachedText78 begins.
    return CachedStrings[77] ?? LoadText(77, 3604, 37);
  }

  public static string CachedText78()
  {
    return CachedStrings[78] ?? LoadText(78, 3641, 4);
  }

  public static string CachedText79()
  {
    return CachedStrings[79] ?? LoadText(79, 3645, 5);
  }

  public static string CachedText80()
  {
    return CachedStrings[80] ?? LoadText(80, 3650, 21);
  }

  public static string CachedText81()
  {
    return CachedStrings[81] ?? LoadText(81, 3671, 4);
  }

  public static string CachedText82()
  {
    return CachedStrings[82] ?? LoadText(82, 3675, 4);
  }

  public static string CachedText83()
  {
    return CachedStrings[83] ?? LoadText(83, 3679, 5);
  }

  public static string CachedText84()
  {
    return CachedStrings[84] ?? LoadText(84, 3684, 6);
  }

  public static string CachedText85()
  {
    // 23 bytes from 3690; the next range starts at 3713.
    return CachedStrings[85] ?? LoadText(85, 3690, 23);
  }

  public static string CachedText86()
  {
    return CachedStrings[86] ?? LoadText(86, 3713, 12);
  }

  public static string CachedText87()
  {
    return CachedStrings[87] ?? LoadText(87, 3725, 4);
  }

  public static string CachedText88()
  {
    return CachedStrings[88] ?? LoadText(88, 3729, 14);
  }

  public static string CachedText89()
  {
    return CachedStrings[89] ?? LoadText(89, 3743, 4);
  }

  public static string CachedText90()
  {
    return CachedStrings[90] ?? LoadText(90, 3747, 4);
  }

  public static string CachedText91()
  {
    return CachedStrings[91] ?? LoadText(91, 3751, 4);
  }

  public static string CachedText92()
  {
    return CachedStrings[92] ?? LoadText(92, 3755, 5);
  }

  public static string CachedText93()
  {
    return CachedStrings[93] ?? LoadText(93, 3760, 6);
  }

  public static string CachedText94()
  {
    return CachedStrings[94] ?? LoadText(94, 3766, 6);
  }

  public static string CachedText95()
  {
    return CachedStrings[95] ?? LoadText(95, 3772, 19);
  }

  public static string CachedText96()
  {
    return CachedStrings[96] ?? LoadText(96, 3791, 11);
  }

  public static string CachedText97()
  {
    return CachedStrings[97] ?? LoadText(97, 3802, 7);
  }

  public static string CachedText98()
  {
    return CachedStrings[98] ?? LoadText(98, 3809, 7);
  }

  public static string CachedText99()
  {
    return CachedStrings[99] ?? LoadText(99, 3816, 3);
  }

  public static string CachedText100()
  {
    return CachedStrings[100] ?? LoadText(100, 3819, 5);
  }

  public static string CachedText101()
  {
    // 3824 + 11 = 3835, the offset of CachedText102.
    return CachedStrings[101] ?? LoadText(101, 3824, 11);
  }

  public static string CachedText102()
  {
    return CachedStrings[102] ?? LoadText(102, 3835, 3);
  }

  public static string CachedText103()
  {
    return CachedStrings[103] ?? LoadText(103, 3838, 9);
  }

  public static string CachedText104()
  {
    return CachedStrings[104] ?? LoadText(104, 3847, 15);
  }

  public static string CachedText105()
  {
    return CachedStrings[105] ?? LoadText(105, 3862, 9);
  }

  public static string CachedText106()
  {
    return CachedStrings[106] ?? LoadText(106, 3871, 13);
  }

  public static string CachedText107()
  {
    return CachedStrings[107] ?? LoadText(107, 3884, 13);
  }

  public static string CachedText108()
  {
    return CachedStrings[108] ?? LoadText(108, 3897, 7);
  }

  public static string CachedText109()
  {
    return CachedStrings[109] ?? LoadText(109, 3904, 6);
  }

  public static string CachedText110()
  {
    return CachedStrings[110] ?? LoadText(110, 3910, 7);
  }

  public static string CachedText111()
  {
    return CachedStrings[111] ?? LoadText(111, 3917, 6);
  }

  public static string CachedText112()
  {
    return CachedStrings[112] ?? LoadText(112, 3923, 8);
  }

  public static string CachedText113()
  {
    // A single byte at 3931, directly followed by CachedText114 at 3932.
    return CachedStrings[113] ?? LoadText(113, 3931, 1);
  }

  public static string CachedText114()
  {
    return CachedStrings[114] ?? LoadText(114, 3932, 6);
  }

  public static string CachedText115()
  {
    return CachedStrings[115] ?? LoadText(115, 3938, 3);
  }

  public static string CachedText116()
  {
    return CachedStrings[116] ?? LoadText(116, 3941, 10);
  }

  public static string CachedText117()
  {
    return CachedStrings[117] ?? LoadText(117, 3951, 3);
  }

  public static string CachedText118()
  {
    return CachedStrings[118] ?? LoadText(118, 3954, 8);
  }

  public static string CachedText119()
  {
    return CachedStrings[119] ?? LoadText(119, 3962, 1);
  }

  public static string CachedText120()
  {
    return CachedStrings[120] ?? LoadText(120, 3963, 3);
  }

  public static string CachedText121()
  {
    return CachedStrings[121] ?? LoadText(121, 3966, 1);
  }

  public static string CachedText122()
  {
    return CachedStrings[122] ?? LoadText(122, 3967, 2);
  }

  public static string CachedText123()
  {
    return CachedStrings[123] ?? LoadText(123, 3969, 4);
  }

  public static string CachedText124()
  {
    // 40 bytes from 3973; 3973 + 40 = 4013, which is the one-byte range of CachedText125.
    return CachedStrings[124] ?? LoadText(124, 3973, 40);
  }

  public static string CachedText125()
  {
    return CachedStrings[125] ?? LoadText(125, 4013, 1);
  }

  public static string CachedText126()
  {
    return CachedStrings[126] ?? LoadText(126, 4014, 4);
  }

  public static string CachedText127()
  {
    return CachedStrings[127] ?? LoadText(127, 4018, 6);
  }

  public static string CachedText128()
  {
    return CachedStrings[128] ?? LoadText(128, 4024, 29);
  }

  public static string CachedText129()
  {
    return CachedStrings[129] ?? LoadText(129, 4053, 9);
  }

  public static string CachedText130()
  {
    return CachedStrings[130] ?? LoadText(130, 4062, 25);
  }

  public static string CachedText131()
  {
    return CachedStrings[131] ?? LoadText(131, 4087, 10);
  }

  public static string CachedText132()
  {
    return CachedStrings[132] ?? LoadText(132, 4097, 12);
  }

  public static string CachedText133()
  {
    return CachedStrings[133] ?? LoadText(133, 4109, 23);
  }

  public static string CachedText134()
  {
    return CachedStrings[134] ?? LoadText(134, 4132, 15);
  }

  public static string CachedText135()
  {
    return CachedStrings[135] ?? LoadText(135, 4147, 24);
  }

  public static string CachedText136()
  {
    return CachedStrings[136] ?? LoadText(136, 4171, 9);
  }

  public static string CachedText137()
  {
    // 4180 + 37 = 4217, the start of CachedText138.
    return CachedStrings[137] ?? LoadText(137, 4180, 37);
  }

  public static string CachedText138()
  {
    return CachedStrings[138] ?? LoadText(138, 4217, 23);
  }

  public static string CachedText139()
  {
    return CachedStrings[139] ?? LoadText(139, 4240, 33);
  }

  public static string CachedText140()
  {
    return CachedStrings[140] ?? LoadText(140, 4273, 10);
  }

  public static string CachedText141()
  {
    return CachedStrings[141] ?? LoadText(141, 4283, 24);
  }

  public static string CachedText142()
  {
    return CachedStrings[142] ?? LoadText(142, 4307, 10);
  }

  public static string CachedText143()
  {
    return CachedStrings[143] ?? LoadText(143, 4317, 25);
  }

  public static string CachedText144()
  {
    return CachedStrings[144] ?? LoadText(144, 4342, 11);
  }

  public static string CachedText145()
  {
    return CachedStrings[145] ?? LoadText(145, 4353, 22);
  }

  public static string CachedText146()
  {
    return CachedStrings[146] ?? LoadText(146, 4375, 4);
  }

  public static string CachedText147()
  {
    return CachedStrings[147] ?? LoadText(147, 4379, 3);
  }

  public static string CachedText148()
  {
    return CachedStrings[148] ?? LoadText(148, 4382, 9);
  }

  public static string CachedText149()
  {
    return CachedStrings[149] ?? LoadText(149, 4391, 6);
  }

  public static string CachedText150()
  {
    return CachedStrings[150] ?? LoadText(150, 4397, 13);
  }

  public static string CachedText151()
  {
    return CachedStrings[151] ?? LoadText(151, 4410, 6);
  }

  public static string CachedText152()
  {
    return CachedStrings[152] ?? LoadText(152, 4416, 7);
  }

  public static string CachedText153()
  {
    return CachedStrings[153] ?? LoadText(153, 4423, 5);
  }

  public static string CachedText154()
  {
    return CachedStrings[154] ?? LoadText(154, 4428, 3);
  }

  public static string CachedText155()
  {
    return CachedStrings[155] ?? LoadText(155, 4431, 4);
  }

  public static string CachedText156()
  {
    return CachedStrings[156] ?? LoadText(156, 4435, 4);
  }

  public static string CachedText157()
  {
    return CachedStrings[157] ?? LoadText(157, 4439, 3);
  }

  public static string CachedText158()
  {
    return CachedStrings[158] ?? LoadText(158, 4442, 1);
  }

  public static string CachedText159()
  {
    return CachedStrings[159] ?? LoadText(159, 4443, 20);
  }

  public static string CachedText160()
  {
    return CachedStrings[160] ?? LoadText(160, 4463, 13);
  }

  public static string CachedText161()
  {
    // 40 bytes from 4476 end at 4515, so CachedText162 starts at 4516.
    return CachedStrings[161] ?? LoadText(161, 4476, 40);
  }

  public static string CachedText162()
  {
    return CachedStrings[162] ?? LoadText(162, 4516, 10);
  }

  public static string CachedText163()
  {
    return CachedStrings[163] ?? LoadText(163, 4526, 5);
  }

  public static string CachedText164()
  {
    return CachedStrings[164] ?? LoadText(164, 4531, 4);
  }

  public static string CachedText165()
  {
    return CachedStrings[165] ?? LoadText(165, 4535, 17);
  }

  public static string CachedText166()
  {
    return CachedStrings[166] ?? LoadText(166, 4552, 4);
  }

  public static string CachedText167()
  {
    return CachedStrings[167] ?? LoadText(167, 4556, 5);
  }

  public static string CachedText168()
  {
    return CachedStrings[168] ?? LoadText(168, 4561, 1);
  }

  public static string CachedText169()
  {
    return CachedStrings[169] ?? LoadText(169, 4562, 15);
  }

  public static string CachedText170()
  {
    return CachedStrings[170] ?? LoadText(170, 4577, 7);
  }

  public static string CachedText171()
  {
    return CachedStrings[171] ?? LoadText(171, 4584, 2);
  }

  public static string CachedText172()
  {
    // Part of an alternating run: 30 bytes at 4586, 2 at 4616 (CachedText173), then 30 at 4618
    // (CachedText174), which ends at 4647.
    return CachedStrings[172] ?? LoadText(172, 4586, 30);
  }

  public static string CachedText173()
  {
    return CachedStrings[173] ?? LoadText(173, 4616, 2);
  }

  public static string CachedText174()
  {
    return CachedStrings[174] ?? LoadText(174, 4618, 30);
  }

  public static string CachedText175()
  {
    return CachedStrings[175] ?? LoadText(175, 4648, 3);
  }

  public static string CachedText176()
  {
    return CachedStrings[176] ?? LoadText(176, 4651, 3);
  }

  public static string CachedText177()
  {
    return CachedStrings[177] ?? LoadText(177, 4654, 2);
  }

  public static string CachedText178()
  {
    return CachedStrings[178] ?? LoadText(178, 4656, 9);
  }

  public static string CachedText179()
  {
    return CachedStrings[179] ?? LoadText(179, 4665, 11);
  }

  public static string CachedText180()
  {
    return CachedStrings[180] ?? LoadText(180, 4676, 16);
  }

  public static string CachedText181()
  {
    return CachedStrings[181] ?? LoadText(181, 4692, 4);
  }

  public static string CachedText182()
  {
    return CachedStrings[182] ?? LoadText(182, 4696, 13);
  }

  public static string CachedText183()
  {
    return CachedStrings[183] ?? LoadText(183, 4709, 3);
  }

  public static string CachedText184()
  {
    return CachedStrings[184] ?? LoadText(184, 4712, 11);
  }

  public static string CachedText185()
  {
    return CachedStrings[185] ?? LoadText(185, 4723, 7);
  }

  public static string CachedText186()
  {
    return CachedStrings[186] ?? LoadText(186, 4730, 9);
  }

  public static string CachedText187()
  {
    return CachedStrings[187] ?? LoadText(187, 4739, 8);
  }

  public static string CachedText188()
  {
    return CachedStrings[188] ?? LoadText(188, 4747, 13);
  }

  public static string CachedText189()
  {
    return CachedStrings[189] ?? LoadText(189, 4760, 2);
  }

  public static string CachedText190()
  {
    return CachedStrings[190] ?? LoadText(190, 4762, 7);
  }

  public static string CachedText191()
  {
    // 4769 + 56 = 4825, the offset of CachedText192.
    return CachedStrings[191] ?? LoadText(191, 4769, 56);
  }

  public static string CachedText192()
  {
    return CachedStrings[192] ?? LoadText(192, 4825, 6);
  }

  public static string CachedText193()
  {
    return CachedStrings[193] ?? LoadText(193, 4831, 8);
  }

  public static string CachedText194()
  {
    return CachedStrings[194] ?? LoadText(194, 4839, 13);
  }

  public static string CachedText195()
  {
    return CachedStrings[195] ?? LoadText(195, 4852, 13);
  }

  public static string CachedText196()
  {
    return CachedStrings[196] ?? LoadText(196, 4865, 9);
  }

  public static string CachedText197()
  {
    return CachedStrings[197] ?? LoadText(197, 4874, 6);
  }

  public static string CachedText198()
  {
    return CachedStrings[198] ?? LoadText(198, 4880, 8);
  }

  public static string CachedText199()
  {
    return CachedStrings[199] ?? LoadText(199, 4888, 9);
  }

  public static string CachedText200()
  {
    return CachedStrings[200] ?? LoadText(200, 4897, 11);
  }

  public static string CachedText201()
  {
    return CachedStrings[201] ?? LoadText(201, 4908, 8);
  }

  public static string CachedText202()
  {
    return CachedStrings[202] ?? LoadText(202, 4916, 10);
  }

  public static string CachedText203()
  {
    return CachedStrings[203] ?? LoadText(203, 4926, 7);
  }

  public static string CachedText204()
  {
    return CachedStrings[204] ?? LoadText(204, 4933, 4);
  }

  public static string CachedText205()
  {
    return CachedStrings[205] ?? LoadText(205, 4937, 2);
  }

  public static string CachedText206()
  {
    return CachedStrings[206] ?? LoadText(206, 4939, 7);
  }

  public static string CachedText207()
  {
    return CachedStrings[207] ?? LoadText(207, 4946, 5);
  }

  public static string CachedText208()
  {
    return CachedStrings[208] ?? LoadText(208, 4951, 12);
  }

  public static string CachedText209()
  {
    return CachedStrings[209] ?? LoadText(209, 4963, 57);
  }

  public static string CachedText210()
  {
    return CachedStrings[210] ?? LoadText(210, 5020, 14);
  }

  public static string CachedText211()
  {
    // 79 bytes from 5034 end at 5112; CachedText212 follows at 5113.
    return CachedStrings[211] ?? LoadText(211, 5034, 79);
  }

  public static string CachedText212()
  {
    return CachedStrings[212] ?? LoadText(212, 5113, 11);
  }

  public static string CachedText213()
  {
    return CachedStrings[213] ?? LoadText(213, 5124, 12);
  }

  public static string CachedText214()
  {
    return CachedStrings[214] ?? LoadText(214, 5136, 14);
  }

  public static string CachedText215()
  {
    // 5150 + 64 = 5214, where CachedText216 starts.
    return CachedStrings[215] ?? LoadText(215, 5150, 64);
  }

  public static string CachedText216()
  {
    return CachedStrings[216] ?? LoadText(216, 5214, 12);
  }

  public static string CachedText217()
  {
    return CachedStrings[217] ?? LoadText(217, 5226, 5);
  }

  public static string CachedText218()
  {
    return CachedStrings[218] ?? LoadText(218, 5231, 11);
  }

  public static string CachedText219()
  {
    return CachedStrings[219] ?? LoadText(219, 5242, 66);
  }

  public static string CachedText220()
  {
    return CachedStrings[220] ?? LoadText(220, 5308, 10);
  }

  public static string CachedText221()
  {
    return CachedStrings[221] ?? LoadText(221, 5318, 8);
  }

  public static string CachedText222()
  {
    return CachedStrings[222] ?? LoadText(222, 5326, 12);
  }

  public static string CachedText223()
  {
    return CachedStrings[223] ?? LoadText(223, 5338, 55);
  }

  public static string CachedText224()
  {
    return CachedStrings[224] ?? LoadText(224, 5393, 10);
  }

  public static string CachedText225()
  {
    return CachedStrings[225] ?? LoadText(225, 5403, 64);
  }

  public static string CachedText226()
  {
    return CachedStrings[226] ?? LoadText(226, 5467, 18);
  }

  public static string CachedText227()
  {
    // 68 bytes from 5485; 5485 + 68 = 5553 for CachedText228.
    return CachedStrings[227] ?? LoadText(227, 5485, 68);
  }

  public static string CachedText228()
  {
    return CachedStrings[228] ?? LoadText(228, 5553, 5);
  }

  public static string CachedText229()
  {
    return CachedStrings[229] ?? LoadText(229, 5558, 17);
  }

  public static string CachedText230()
  {
    return CachedStrings[230] ?? LoadText(230, 5575, 34);
  }

  public static string CachedText231()
  {
    return CachedStrings[231] ?? LoadText(231, 5609, 60);
  }

  public static string CachedText232()
  {
    // A one-byte range at 5669 that sits between 5609 + 60 (CachedText231) and 5670
    // (CachedText233).
    return CachedStrings[232] ?? LoadText(232, 5669, 1);
  }

  public static string CachedText233()
  {
    return CachedStrings[233] ?? LoadText(233, 5670, 21);
  }

  public static string CachedText234()
  {
    return CachedStrings[234] ?? LoadText(234, 5691, 37);
  }

  public static string CachedText235()
  {
    // 98 bytes from 5728 end at 5825, so CachedText236 starts at 5826.
    return CachedStrings[235] ?? LoadText(235, 5728, 98);
  }

  public static string CachedText236()
  {
    return CachedStrings[236] ?? LoadText(236, 5826, 11);
  }

  public static string CachedText237()
  {
    return CachedStrings[237] ?? LoadText(237, 5837, 11);
  }

  public static string CachedText238()
  {
    return CachedStrings[238] ?? LoadText(238, 5848, 2);
  }

  public static string CachedText239()
  {
    return CachedStrings[239] ?? LoadText(239, 5850, 6);
  }

  public static string CachedText240()
  {
    return CachedStrings[240] ?? LoadText(240, 5856, 5);
  }

  public static string CachedText241()
  {
    return CachedStrings[241] ?? LoadText(241, 5861, 53);
  }

  public static string CachedText242()
  {
    return CachedStrings[242] ?? LoadText(242, 5914, 4);
  }

  public static string CachedText243()
  {
    return CachedStrings[243] ?? LoadText(243, 5918, 2);
  }

  public static string CachedText244()
  {
    // One byte at 5920. CachedText245 then reads 5921 to 5924, and CachedText246 reads the single
    // byte at 5925.
    return CachedStrings[244] ?? LoadText(244, 5920, 1);
  }

  public static string CachedText245()
  {
    return CachedStrings[245] ?? LoadText(245, 5921, 4);
  }

  public static string CachedText246()
  {
    return CachedStrings[246] ?? LoadText(246, 5925, 1);
  }

  public static string CachedText247()
  {
    return CachedStrings[247] ?? LoadText(247, 5926, 32);
  }

  public static string CachedText248()
  {
    return CachedStrings[248] ?? LoadText(248, 5958, 25);
  }

  public static string CachedText249()
  {
    return CachedStrings[249] ?? LoadText(249, 5983, 4);
  }

  public static string CachedText250()
  {
    return CachedStrings[250] ?? LoadText(250, 5987, 4);
  }

  public static string CachedText251()
  {
    return CachedStrings[251] ?? LoadText(251, 5991, 10);
  }

  public static string CachedText252()
  {
    return CachedStrings[252] ?? LoadText(252, 6001, 53);
  }

  public static string CachedText253()
  {
    return CachedStrings[253] ?? LoadText(253, 6054, 13);
  }

  public static string CachedText254()
  {
    return CachedStrings[254] ?? LoadText(254, 6067, 15);
  }

  public static string CachedText255()
  {
    return CachedStrings[255] ?? LoadText(255, 6082, 12);
  }

  public static string CachedText256()
  {
    return CachedStrings[256] ?? LoadText(256, 6094, 37);
  }

  public static string CachedText257()
  {
    // 154 bytes from 6131; 6131 + 154 = 6285, the offset of CachedText258.
    return CachedStrings[257] ?? LoadText(257, 6131, 154);
  }

  public static string CachedText258()
  {
    return CachedStrings[258] ?? LoadText(258, 6285, 27);
  }

  public static string CachedText259()
  {
    return CachedStrings[259] ?? LoadText(259, 6312, 24);
  }

  public static string CachedText260()
  {
    // Starts a run of long ranges: 6336 + 138 = 6474 (CachedText261), 6474 + 104 = 6578
    // (CachedText262), 6578 + 137 = 6715 (CachedText263).
    return CachedStrings[260] ?? LoadText(260, 6336, 138);
  }

  public static string CachedText261()
  {
    return CachedStrings[261] ?? LoadText(261, 6474, 104);
  }

  public static string CachedText262()
  {
    return CachedStrings[262] ?? LoadText(262, 6578, 137);
  }

  public static string CachedText263()
  {
    // 173 bytes from 6715 end at 6887, and CachedText264 reads 85 more bytes from 6888 up to 6972.
    return CachedStrings[263] ?? LoadText(263, 6715, 173);
  }

  public static string CachedText264()
  {
    return CachedStrings[264] ?? LoadText(264, 6888, 85);
  }

  public static string CachedText265()
  {
    return CachedStrings[265] ?? LoadText(265, 6973, 3);
  }

  public static string CachedText266()
  {
    return CachedStrings[266] ?? LoadText(266, 6976, 12);
  }

  public static string CachedText267()
  {
    return CachedStrings[267] ?? LoadText(267, 6988, 46);
  }

  public static string CachedText268()
  {
    return CachedStrings[268] ?? LoadText(268, 7034, 36);
  }

  public static string CachedText269()
  {
    return CachedStrings[269] ?? LoadText(269, 7070, 13);
  }

  public static string CachedText270()
  {
    // 7083 + 73 = 7156, the start of CachedText271.
    return CachedStrings[270] ?? LoadText(270, 7083, 73);
  }

  public static string CachedText271()
  {
    return CachedStrings[271] ?? LoadText(271, 7156, 27);
  }

  public static string CachedText272()
  {
    return CachedStrings[272] ?? LoadText(272, 7183, 27);
  }

  public static string CachedText273()
  {
    return CachedStrings[273] ?? LoadText(273, 7210, 8);
  }

  public static string CachedText274()
  {
    return CachedStrings[274] ?? LoadText(274, 7218, 12);
  }

  public static string CachedText275()
  {
    // 91 bytes from 7230; CachedText276 follows at 7321.
    return CachedStrings[275] ?? LoadText(275, 7230, 91);
  }

  public static string CachedText276()
  {
    return CachedStrings[276] ?? LoadText(276, 7321, 44);
  }

  public static string CachedText277()
  {
    return CachedStrings[277] ?? LoadText(277, 7365, 49);
  }

  public static string CachedText278()
  {
    return CachedStrings[278] ?? LoadText(278, 7414, 27);
  }

  public static string CachedText279()
  {
    return CachedStrings[279] ?? LoadText(279, 7441, 23);
  }

  public static string CachedText280()
  {
    return CachedStrings[280] ?? LoadText(280, 7464, 20);
  }

  public static string CachedText281()
  {
    return CachedStrings[281] ?? LoadText(281, 7484, 20);
  }

  public static string CachedText282()
  {
    return CachedStrings[282] ?? LoadText(282, 7504, 2);
  }

  public static string CachedText283()
  {
    return CachedStrings[283] ?? LoadText(283, 7506, 11);
  }

  public static string CachedText284()
  {
    return CachedStrings[284] ?? LoadText(284, 7517, 6);
  }

  public static string CachedText285()
  {
    return CachedStrings[285] ?? LoadText(285, 7523, 12);
  }

  public static string CachedText286()
  {
    return CachedStrings[286] ?? LoadText(286, 7535, 9);
  }

  public static string CachedText287()
  {
    return CachedStrings[287] ?? LoadText(287, 7544, 9);
  }

  public static string CachedText288()
  {
    return CachedStrings[288] ?? LoadText(288, 7553, 5);
  }

  public static string CachedText289()
  {
    return CachedStrings[289] ?? LoadText(289, 7558, 5);
  }

  public static string CachedText290()
  {
    return CachedStrings[290] ?? LoadText(290, 7563, 5);
  }

  public static string CachedText291()
  {
    return CachedStrings[291] ?? LoadText(291, 7568, 3);
  }

  public static string CachedText292()
  {
    return CachedStrings[292] ?? LoadText(292, 7571, 6);
  }

  public static string CachedText293()
  {
    return CachedStrings[293] ?? LoadText(293, 7577, 13);
  }

  public static string CachedText294()
  {
    return CachedStrings[294] ?? LoadText(294, 7590, 8);
  }

  public static string CachedText295()
  {
    return CachedStrings[295] ?? LoadText(295, 7598, 10);
  }

  public static string CachedText296()
  {
    return CachedStrings[296] ?? LoadText(296, 7608, 7);
  }

  public static string CachedText297()
  {
    return CachedStrings[297] ?? LoadText(297, 7615, 12);
  }

  public static string CachedText298()
  {
    return CachedStrings[298] ?? LoadText(298, 7627, 9);
  }

  public static string CachedText299()
  {
    return CachedStrings[299] ?? LoadText(299, 7636, 15);
  }

  public static string CachedText300()
  {
    // Three equal 11-byte ranges follow one another: 7651, 7662 and 7673, ending at 7683 so
    // CachedText303 starts at 7684.
    return CachedStrings[300] ?? LoadText(300, 7651, 11);
  }

  public static string CachedText301()
  {
    return CachedStrings[301] ?? LoadText(301, 7662, 11);
  }

  public static string CachedText302()
  {
    return CachedStrings[302] ?? LoadText(302, 7673, 11);
  }

  public static string CachedText303()
  {
    return CachedStrings[303] ?? LoadText(303, 7684, 10);
  }

  public static string CachedText304()
  {
    return CachedStrings[304] ?? LoadText(304, 7694, 10);
  }

  public static string CachedText305()
  {
    return CachedStrings[305] ?? LoadText(305, 7704, 10);
  }

  public static string CachedText306()
  {
    return CachedStrings[306] ?? LoadText(306, 7714, 12);
  }

  public static string CachedText307()
  {
    return CachedStrings[307] ?? LoadText(307, 7726, 10);
  }

  public static string CachedText308()
  {
    return CachedStrings[308] ?? LoadText(308, 7736, 6);
  }

  public static string CachedText309()
  {
    return CachedStrings[309] ?? LoadText(309, 7742, 20);
  }

  public static string CachedText310()
  {
    // 7762 + 55 = 7817, the offset of CachedText311.
    return CachedStrings[310] ?? LoadText(310, 7762, 55);
  }

  public static string CachedText311()
  {
    return CachedStrings[311] ?? LoadText(311, 7817, 5);
  }

  public static string CachedText312()
  {
    return CachedStrings[312] ?? LoadText(312, 7822, 5);
  }

  public static string CachedText313()
  {
    return CachedStrings[313] ?? LoadText(313, 7827, 29);
  }

  public static string CachedText314()
  {
    return CachedStrings[314] ?? LoadText(314, 7856, 7);
  }

  public static string CachedText315()
  {
    return CachedStrings[315] ?? LoadText(315, 7863, 16);
  }

  public static string CachedText316()
  {
    return CachedStrings[316] ?? LoadText(316, 7879, 8);
  }

  public static string CachedText317()
  {
    return CachedStrings[317] ?? LoadText(317, 7887, 7);
  }

  public static string CachedText318()
  {
    return CachedStrings[318] ?? LoadText(318, 7894, 14);
  }

  public static string CachedText319()
  {
    return CachedStrings[319] ?? LoadText(319, 7908, 11);
  }

  public static string CachedText320()
  {
    return CachedStrings[320] ?? LoadText(320, 7919, 14);
  }

  public static string CachedText321()
  {
    return CachedStrings[321] ?? LoadText(321, 7933, 6);
  }

  public static string CachedText322()
  {
    return CachedStrings[322] ?? LoadText(322, 7939, 2);
  }

  public static string CachedText323()
  {
    return CachedStrings[323] ?? LoadText(323, 7941, 8);
  }

  public static string CachedText324()
  {
    return CachedStrings[324] ?? LoadText(324, 7949, 5);
  }

  public static string CachedText325()
  {
    return CachedStrings[325] ?? LoadText(325, 7954, 4);
  }

  public static string CachedText326()
  {
    return CachedStrings[326] ?? LoadText(326, 7958, 5);
  }

  public static string CachedText327()
  {
    // The first of four consecutive one-byte ranges, at 7963, 7964, 7965 and 7966, after which
    // CachedText331 starts at 7967.
    return CachedStrings[327] ?? LoadText(327, 7963, 1);
  }

  public static string CachedText328()
  {
    return CachedStrings[328] ?? LoadText(328, 7964, 1);
  }

  public static string CachedText329()
  {
    return CachedStrings[329] ?? LoadText(329, 7965, 1);
  }

  public static string CachedText330()
  {
    return CachedStrings[330] ?? LoadText(330, 7966, 1);
  }

  public static string CachedText331()
  {
    return CachedStrings[331] ?? LoadText(331, 7967, 12);
  }

  public static string CachedText332()
  {
    return CachedStrings[332] ?? LoadText(332, 7979, 7);
  }

  public static string CachedText333()
  {
    return CachedStrings[333] ?? LoadText(333, 7986, 33);
  }

  public static string CachedText334()
  {
    return CachedStrings[334] ?? LoadText(334, 8019, 15);
  }

  public static string CachedText335()
  {
    // 33 bytes from 8034 end at 8066; CachedText336 follows at 8067.
    return CachedStrings[335] ?? LoadText(335, 8034, 33);
  }

  public static string CachedText336()
  {
    return CachedStrings[336] ?? LoadText(336, 8067, 15);
  }

  public static string CachedText337()
  {
    return CachedStrings[337] ?? LoadText(337, 8082, 7);
  }

  public static string CachedText338()
  {
    return CachedStrings[338] ?? LoadText(338, 8089, 8);
  }

  public static string CachedText339()
  {
    return CachedStrings[339] ?? LoadText(339, 8097, 21);
  }

  public static string CachedText340()
  {
    return CachedStrings[340] ?? LoadText(340, 8118, 3);
  }

  public static string CachedText341()
  {
    return CachedStrings[341] ?? LoadText(341, 8121, 2);
  }

  public static string CachedText342()
  {
    return CachedStrings[342] ?? LoadText(342, 8123, 5);
  }

  public static string CachedText343()
  {
    return CachedStrings[343] ?? LoadText(343, 8128, 3);
  }

  public static string CachedText344()
  {
    return CachedStrings[344] ?? LoadText(344, 8131, 2);
  }

  public static string CachedText345()
  {
    // 8133 + 12 = 8145, where CachedText346 begins.
    return CachedStrings[345] ?? LoadText(345, 8133, 12);
  }

  public static string CachedText346()
  {
    return CachedStrings[346] ?? LoadText(346, 8145, 13);
  }

  public static string CachedText347()
  {
    return CachedStrings[347] ?? LoadText(347, 8158, 2);
  }

  public static string CachedText348()
  {
    return CachedStrings[348] ?? LoadText(348, 8160, 3);
  }

  public static string CachedText349()
  {
    return CachedStrings[349] ?? LoadText(349, 8163, 5);
  }

  public static string CachedText350()
  {
    return CachedStrings[350] ?? LoadText(350, 8168, 8);
  }

  public static string CachedText351()
  {
    return CachedStrings[351] ?? LoadText(351, 8176, 11);
  }

  public static string CachedText352()
  {
    return CachedStrings[352] ?? LoadText(352, 8187, 10);
  }

  public static string CachedText353()
  {
    // The last range: 8 bytes from 8197, ending at byte 8204. This is why EncodedBytes needs at
    // least 8205 bytes and CachedStrings needs 354 slots for every accessor to succeed.
    return CachedStrings[353] ?? LoadText(353, 8197, 8);
  }
}
