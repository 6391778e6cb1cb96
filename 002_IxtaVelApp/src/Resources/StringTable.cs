/*
 * Serves a fixed set of text values out of one shared UTF-8 byte buffer, decoding each slice only
 * the first time it is asked for and keeping the result for later calls. Each numbered accessor
 * pairs a slot in the strings cache with a byte offset and a byte count inside Utf8Data. On a
 * cache miss it hands those three numbers to Decode, which builds the string, stores it in the
 * slot and returns it. A second call to the same accessor is then a plain array read. Both static
 * arrays are shared state and must be assigned, large enough for the highest slot and the last
 * byte range, before any accessor runs.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Resources
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal partial class StringTable
    {
        /// <summary>
        /// Holds the encoded bytes of the entries back to back, and the accessors address it by
        /// byte offset and byte count, never by character position. The furthest range read in this
        /// class is Text396's, 17 bytes from offset 5883, so the buffer needs at least 5900 bytes.
        /// If it is still null when a slot misses, GetString throws ArgumentNullException.
        /// </summary>
        internal static byte[] Utf8Data;

        /// <summary>
        /// Cache with one slot per accessor, indexed by the number in the accessor's name, where
        /// null means "not decoded yet". Slots 0 through 396 are read, so the array needs at least
        /// 397 elements; a shorter array makes the accessor's own read throw
        /// IndexOutOfRangeException before Decode is reached. Slots are filled here but never
        /// cleared, so a decoded value lasts as long as the array does.
        /// </summary>
        internal static string[] strings;

        /// <summary>
        /// Runs only on a cache miss. It decodes count bytes starting at offset, stores the result
        /// in slot index and returns that same instance, so the caller and every later reader share
        /// one string object. No argument is checked here: a range running past the end of Utf8Data
        /// makes GetString throw ArgumentOutOfRangeException, and in that case nothing is stored
        /// and the slot stays null.
        /// </summary>
        private static string Decode(int index, int offset, int count)
        {
            // Count is a number of bytes, so a slice holding multi-byte sequences produces fewer
            // characters than count. Encoding.UTF8 replaces malformed sequences with U+FFFD
            // instead of throwing. As a result, an offset that splits a character yields
            // replacement characters rather than an exception.
            string text = Encoding.UTF8.GetString(Utf8Data, offset, count);
            // Storing before returning is what makes the cache work, because the accessor's null
            // check finds this value on its next call. If two threads miss the same slot together,
            // both decode and both store. Each stores an equal string, so callers see the same
            // text either way.
            strings[index] = text;
            // Returns the local rather than reading strings[index] again, so the caller gets
            // exactly the string decoded here even if another thread stores into the slot in
            // between.
            return text;
        }

        /// <summary>
        /// Text0 reads the first 26 bytes of Utf8Data, offsets 0 through 25. The accessors in this
        /// class share its shape. Each reads the slot whose number matches its name and, only when
        /// that slot is null, calls Decode with the same slot number, a byte offset and a byte
        /// count.
        /// </summary>
        public static string Text0()
        {
            // The slot number appears twice, once for the read and once as Decode's index, and
            // both must match. If they differ, the value is stored in a slot this accessor never
            // reads, and it decodes again on every call.
            return strings[0] ?? Decode(0, 0, 26);
        }

        /// <summary>
        /// Offset 26 is exactly where Text0 ends (0 + 26), so the two slices touch with no gap or
        /// overlap; Text1 spans bytes 26 through 70.
        /// </summary>
        public static string Text1()
        {
            return strings[1] ?? Decode(1, 26, 45);
        }

        /// <summary>
        /// Text2 starts at 71 because Text1 ends there: 26 + 45 = 71. Its 33 bytes run through
        /// offset 103.
        /// </summary>
        public static string Text2()
        {
            return strings[2] ?? Decode(2, 71, 33);
        }

        /// <summary>
        /// 71 + 33 = 104 gives Text3's start. With 19 bytes it ends at 122, just before 123, the
        /// offset Text4 uses.
        /// </summary>
        public static string Text3()
        {
            return strings[3] ?? Decode(3, 104, 19);
        }

        public static string Text4()
        {
            return strings[4] ?? Decode(4, 123, 42);
        }

        /// <summary>
        /// Text5's 43 bytes decode to at most 43 characters, and to fewer if any character needs
        /// more than one byte in UTF-8.
        /// </summary>
        public static string Text5()
        {
            return strings[5] ?? Decode(5, 165, 43);
        }

        public static string Text6()
        {
            return strings[6] ?? Decode(6, 208, 31);
        }

        public static string Text7()
        {
            return strings[7] ?? Decode(7, 239, 45);
        }

        /// <summary>
        /// Text8 begins at 284, which is Text7's 239 plus its 45 bytes. Changing the length of one
        /// slice therefore means shifting the offsets of the slices after it by the same amount, or
        /// neighbouring entries start to overlap or leave gaps.
        /// </summary>
        public static string Text8()
        {
            return strings[8] ?? Decode(8, 284, 44);
        }

        public static string Text9()
        {
            return strings[9] ?? Decode(9, 328, 44);
        }

        public static string Text10()
        {
            return strings[10] ?? Decode(10, 372, 32);
        }

        public static string Text11()
        {
            return strings[11] ?? Decode(11, 404, 47);
        }

        public static string Text12()
        {
            return strings[12] ?? Decode(12, 451, 35);
        }

        public static string Text13()
        {
            return strings[13] ?? Decode(13, 486, 33);
        }

        public static string Text14()
        {
            return strings[14] ?? Decode(14, 519, 34);
        }

        public static string Text15()
        {
            return strings[15] ?? Decode(15, 553, 32);
        }

        /// <summary>
        /// Text16 takes 48 bytes from 585 (553 + 32), and its end, 633, is where Text17 begins.
        /// </summary>
        public static string Text16()
        {
            return strings[16] ?? Decode(16, 585, 48);
        }

        public static string Text17()
        {
            return strings[17] ?? Decode(17, 633, 45);
        }

        public static string Text18()
        {
            return strings[18] ?? Decode(18, 678, 46);
        }

        public static string Text19()
        {
            return strings[19] ?? Decode(19, 724, 34);
        }

        public static string Text20()
        {
            return strings[20] ?? Decode(20, 758, 35);
        }

        public static string Text21()
        {
            return strings[21] ?? Decode(21, 793, 35);
        }

        public static string Text22()
        {
            return strings[22] ?? Decode(22, 828, 37);
        }

        public static string Text23()
        {
            return strings[23] ?? Decode(23, 865, 33);
        }

        public static string Text24()
        {
            return strings[24] ?? Decode(24, 898, 33);
        }

        public static string Text25()
        {
            return strings[25] ?? Decode(25, 931, 66);
        }

        /// <summary>
        /// Text26 reads 80 bytes starting at 997, which is Text25's 931 plus its 66 bytes. Its end,
        /// 1077, is the offset Text27 begins at.
        /// </summary>
        public static string Text26()
        {
            return strings[26] ?? Decode(26, 997, 80);
        }

        public static string Text27()
        {
            return strings[27] ?? Decode(27, 1077, 54);
        }

        public static string Text28()
        {
            return strings[28] ?? Decode(28, 1131, 68);
        }

        public static string Text29()
        {
            return strings[29] ?? Decode(29, 1199, 32);
        }

        public static string Text30()
        {
            return strings[30] ?? Decode(30, 1231, 43);
        }

        public static string Text31()
        {
            return strings[31] ?? Decode(31, 1274, 32);
        }

        public static string Text32()
        {
            return strings[32] ?? Decode(32, 1306, 32);
        }

        public static string Text33()
        {
            return strings[33] ?? Decode(33, 1338, 43);
        }

        public static string Text34()
        {
            return strings[34] ?? Decode(34, 1381, 42);
        }

        /// <summary>
        /// Text35 begins at 1423, Text34's offset of 1381 plus its 42 bytes, and covers seven bytes
        /// through 1429.
        /// </summary>
        public static string Text35()
        {
            return strings[35] ?? Decode(35, 1423, 7);
        }

        public static string Text36()
        {
            return strings[36] ?? Decode(36, 1430, 7);
        }

        public static string Text37()
        {
            return strings[37] ?? Decode(37, 1437, 10);
        }

        public static string Text38()
        {
            return strings[38] ?? Decode(38, 1447, 7);
        }

        /// <summary>
        /// Text39 is three bytes at 1454 (1447 + 7), and Text40 begins right after it at 1457.
        /// Lengthening Text39 by one byte would require moving Text40's offset, and the offsets
        /// after it, up by one as well.
        /// </summary>
        public static string Text39()
        {
            return strings[39] ?? Decode(39, 1454, 3);
        }

        public static string Text40()
        {
            return strings[40] ?? Decode(40, 1457, 7);
        }

        public static string Text41()
        {
            return strings[41] ?? Decode(41, 1464, 5);
        }

        public static string Text42()
        {
            return strings[42] ?? Decode(42, 1469, 7);
        }

        public static string Text43()
        {
            return strings[43] ?? Decode(43, 1476, 9);
        }

        public static string Text44()
        {
            return strings[44] ?? Decode(44, 1485, 8);
        }

        /// <summary>
        /// 1485 + 8 = 1493, so Text45 follows Text44 directly and its seven bytes end at 1499.
        /// </summary>
        public static string Text45()
        {
            return strings[45] ?? Decode(45, 1493, 7);
        }

        public static string Text46()
        {
            return strings[46] ?? Decode(46, 1500, 7);
        }

        public static string Text47()
        {
            return strings[47] ?? Decode(47, 1507, 6);
        }

        public static string Text48()
        {
            return strings[48] ?? Decode(48, 1513, 4);
        }

        public static string Text49()
        {
            return strings[49] ?? Decode(49, 1517, 12);
        }

        public static string Text50()
        {
            return strings[50] ?? Decode(50, 1529, 8);
        }

        public static string Text51()
        {
            return strings[51] ?? Decode(51, 1537, 9);
        }

        public static string Text52()
        {
            return strings[52] ?? Decode(52, 1546, 9);
        }

        public static string Text53()
        {
            return strings[53] ?? Decode(53, 1555, 7);
        }

        public static string Text54()
        {
            return strings[54] ?? Decode(54, 1562, 4);
        }

        /// <summary>
        /// Text55 starts at 1566, Text54's 1562 plus four bytes, and reads six bytes.
        /// </summary>
        public static string Text55()
        {
            return strings[55] ?? Decode(55, 1566, 6);
        }

        public static string Text56()
        {
            return strings[56] ?? Decode(56, 1572, 8);
        }

        public static string Text57()
        {
            return strings[57] ?? Decode(57, 1580, 5);
        }

        public static string Text58()
        {
            return strings[58] ?? Decode(58, 1585, 6);
        }

        public static string Text59()
        {
            return strings[59] ?? Decode(59, 1591, 5);
        }

        public static string Text60()
        {
            return strings[60] ?? Decode(60, 1596, 4);
        }

        public static string Text61()
        {
            return strings[61] ?? Decode(61, 1600, 8);
        }

        public static string Text62()
        {
            return strings[62] ?? Decode(62, 1608, 11);
        }

        public static string Text63()
        {
            return strings[63] ?? Decode(63, 1619, 12);
        }

        public static string Text64()
        {
            return strings[64] ?? Decode(64, 1631, 8);
        }

        public static string Text65()
        {
            return strings[65] ?? Decode(65, 1639, 3);
        }

        public static string Text66()
        {
            return strings[66] ?? Decode(66, 1642, 6);
        }

        public static string Text67()
        {
            return strings[67] ?? Decode(67, 1648, 7);
        }

        public static string Text68()
        {
            return strings[68] ?? Decode(68, 1655, 10);
        }

        public static string Text69()
        {
            return strings[69] ?? Decode(69, 1665, 6);
        }

        public static string Text70()
        {
            return strings[70] ?? Decode(70, 1671, 5);
        }

        public static string Text71()
        {
            return strings[71] ?? Decode(71, 1676, 9);
        }

        public static string Text72()
        {
            return strings[72] ?? Decode(72, 1685, 5);
        }

        public static string Text73()
        {
            return strings[73] ?? Decode(73, 1690, 12);
        }

        public static string Text74()
        {
            return strings[74] ?? Decode(74, 1702, 11);
        }

        /// <summary>
        /// Text75 reads eight bytes at 1713, where Text74's eleven bytes from 1702 end.
        /// </summary>
        public static string Text75()
        {
            return strings[75] ?? Decode(75, 1713, 8);
        }

        public static string Text76()
        {
            return strings[76] ?? Decode(76, 1721, 7);
        }

        public static string Text77()
        {
            return strings[77] ?? Decode(77, 1728, 8);
        }

        public static string Text78()
        {
            return strings[78] ?? Decode(78, 1736, 10);
        }

        public static string Text79()
        {
            return strings[79] ?? Decode(79, 1746, 7);
        }

        public static string Text80()
        {
            return strings[80] ?? Decode(80, 1753, 5);
        }

        public static string Text81()
        {
            return strings[81] ?? Decode(81, 1758, 6);
        }

        public static string Text82()
        {
            return strings[82] ?? Decode(82, 1764, 8);
        }

        public static string Text83()
        {
            return strings[83] ?? Decode(83, 1772, 11);
        }

        public static string Text84()
        {
            return strings[84] ?? Decode(84, 1783, 8);
        }

        public static string Text85()
        {
            return strings[85] ?? Decode(85, 1791, 9);
        }

        public static string Text86()
        {
            return strings[86] ?? Decode(86, 1800, 6);
        }

        public static string Text87()
        {
            return strings[87] ?? Decode(87, 1806, 13);
        }

        public static string Text88()
        {
            return strings[88] ?? Decode(88, 1819, 9);
        }

        public static string Text89()
        {
            return strings[89] ?? Decode(89, 1828, 13);
        }

        public static string Text90()
        {
            return strings[90] ?? Decode(90, 1841, 12);
        }

        public static string Text91()
        {
            return strings[91] ?? Decode(91, 1853, 12);
        }

        public static string Text92()
        {
            return strings[92] ?? Decode(92, 1865, 12);
        }

        /// <summary>
        /// Text93 holds 16 bytes from 1877 (1865 + 12) through 1892, and Text94 resumes at 1893.
        /// </summary>
        public static string Text93()
        {
            return strings[93] ?? Decode(93, 1877, 16);
        }

        public static string Text94()
        {
            return strings[94] ?? Decode(94, 1893, 12);
        }

        public static string Text95()
        {
            return strings[95] ?? Decode(95, 1905, 15);
        }

        public static string Text96()
        {
            return strings[96] ?? Decode(96, 1920, 11);
        }

        public static string Text97()
        {
            return strings[97] ?? Decode(97, 1931, 10);
        }

        public static string Text98()
        {
            return strings[98] ?? Decode(98, 1941, 11);
        }

        public static string Text99()
        {
            return strings[99] ?? Decode(99, 1952, 10);
        }

        /// <summary>
        /// 1952 + 10 = 1962, so Text100 follows Text99 directly; its eleven bytes cover 1962
        /// through 1972.
        /// </summary>
        public static string Text100()
        {
            return strings[100] ?? Decode(100, 1962, 11);
        }

        public static string Text101()
        {
            return strings[101] ?? Decode(101, 1973, 12);
        }

        public static string Text102()
        {
            return strings[102] ?? Decode(102, 1985, 12);
        }

        public static string Text103()
        {
            return strings[103] ?? Decode(103, 1997, 11);
        }

        public static string Text104()
        {
            return strings[104] ?? Decode(104, 2008, 12);
        }

        public static string Text105()
        {
            return strings[105] ?? Decode(105, 2020, 11);
        }

        public static string Text106()
        {
            return strings[106] ?? Decode(106, 2031, 10);
        }

        public static string Text107()
        {
            return strings[107] ?? Decode(107, 2041, 11);
        }

        public static string Text108()
        {
            return strings[108] ?? Decode(108, 2052, 10);
        }

        public static string Text109()
        {
            return strings[109] ?? Decode(109, 2062, 9);
        }

        public static string Text110()
        {
            return strings[110] ?? Decode(110, 2071, 13);
        }

        public static string Text111()
        {
            return strings[111] ?? Decode(111, 2084, 14);
        }

        public static string Text112()
        {
            return strings[112] ?? Decode(112, 2098, 12);
        }

        public static string Text113()
        {
            return strings[113] ?? Decode(113, 2110, 13);
        }

        public static string Text114()
        {
            return strings[114] ?? Decode(114, 2123, 10);
        }

        public static string Text115()
        {
            return strings[115] ?? Decode(115, 2133, 10);
        }

        public static string Text116()
        {
            return strings[116] ?? Decode(116, 2143, 8);
        }

        public static string Text117()
        {
            return strings[117] ?? Decode(117, 2151, 11);
        }

        public static string Text118()
        {
            return strings[118] ?? Decode(118, 2162, 8);
        }

        public static string Text119()
        {
            return strings[119] ?? Decode(119, 2170, 9);
        }

        /// <summary>
        /// Text120 reads seven bytes at 2179, where Text119's nine bytes from 2170 end.
        /// </summary>
        public static string Text120()
        {
            return strings[120] ?? Decode(120, 2179, 7);
        }

        public static string Text121()
        {
            return strings[121] ?? Decode(121, 2186, 10);
        }

        public static string Text122()
        {
            return strings[122] ?? Decode(122, 2196, 13);
        }

        public static string Text123()
        {
            return strings[123] ?? Decode(123, 2209, 13);
        }

        public static string Text124()
        {
            return strings[124] ?? Decode(124, 2222, 5);
        }

        public static string Text125()
        {
            return strings[125] ?? Decode(125, 2227, 12);
        }

        public static string Text126()
        {
            return strings[126] ?? Decode(126, 2239, 12);
        }

        public static string Text127()
        {
            return strings[127] ?? Decode(127, 2251, 8);
        }

        public static string Text128()
        {
            return strings[128] ?? Decode(128, 2259, 11);
        }

        public static string Text129()
        {
            return strings[129] ?? Decode(129, 2270, 7);
        }

        public static string Text130()
        {
            return strings[130] ?? Decode(130, 2277, 8);
        }

        public static string Text131()
        {
            return strings[131] ?? Decode(131, 2285, 10);
        }

        public static string Text132()
        {
            return strings[132] ?? Decode(132, 2295, 5);
        }

        public static string Text133()
        {
            return strings[133] ?? Decode(133, 2300, 11);
        }

        public static string Text134()
        {
            return strings[134] ?? Decode(134, 2311, 7);
        }

        public static string Text135()
        {
            return strings[135] ?? Decode(135, 2318, 10);
        }

        public static string Text136()
        {
            return strings[136] ?? Decode(136, 2328, 12);
        }

        public static string Text137()
        {
            return strings[137] ?? Decode(137, 2340, 6);
        }

        public static string Text138()
        {
            return strings[138] ?? Decode(138, 2346, 7);
        }

        public static string Text139()
        {
            return strings[139] ?? Decode(139, 2353, 7);
        }

        public static string Text140()
        {
            return strings[140] ?? Decode(140, 2360, 8);
        }

        public static string Text141()
        {
            return strings[141] ?? Decode(141, 2368, 8);
        }

        /// <summary>
        /// Text142 takes 14 bytes from 2376 (2368 + 8), ending before 2390, where Text143 starts.
        /// </summary>
        public static string Text142()
        {
            return strings[142] ?? Decode(142, 2376, 14);
        }

        public static string Text143()
        {
            return strings[143] ?? Decode(143, 2390, 8);
        }

        public static string Text144()
        {
            return strings[144] ?? Decode(144, 2398, 10);
        }

        public static string Text145()
        {
            return strings[145] ?? Decode(145, 2408, 9);
        }

        public static string Text146()
        {
            return strings[146] ?? Decode(146, 2417, 13);
        }

        public static string Text147()
        {
            return strings[147] ?? Decode(147, 2430, 13);
        }

        public static string Text148()
        {
            return strings[148] ?? Decode(148, 2443, 12);
        }

        public static string Text149()
        {
            return strings[149] ?? Decode(149, 2455, 12);
        }

        public static string Text150()
        {
            return strings[150] ?? Decode(150, 2467, 11);
        }

        public static string Text151()
        {
            return strings[151] ?? Decode(151, 2478, 11);
        }

        public static string Text152()
        {
            return strings[152] ?? Decode(152, 2489, 9);
        }

        public static string Text153()
        {
            return strings[153] ?? Decode(153, 2498, 12);
        }

        /// <summary>
        /// Text154 holds 17 bytes from 2510 (2498 + 12) to 2526, and Text155 resumes at 2527.
        /// </summary>
        public static string Text154()
        {
            return strings[154] ?? Decode(154, 2510, 17);
        }

        public static string Text155()
        {
            return strings[155] ?? Decode(155, 2527, 10);
        }

        public static string Text156()
        {
            return strings[156] ?? Decode(156, 2537, 10);
        }

        public static string Text157()
        {
            return strings[157] ?? Decode(157, 2547, 11);
        }

        public static string Text158()
        {
            return strings[158] ?? Decode(158, 2558, 7);
        }

        public static string Text159()
        {
            return strings[159] ?? Decode(159, 2565, 8);
        }

        public static string Text160()
        {
            return strings[160] ?? Decode(160, 2573, 11);
        }

        public static string Text161()
        {
            return strings[161] ?? Decode(161, 2584, 10);
        }

        public static string Text162()
        {
            return strings[162] ?? Decode(162, 2594, 9);
        }

        public static string Text163()
        {
            return strings[163] ?? Decode(163, 2603, 12);
        }

        public static string Text164()
        {
            return strings[164] ?? Decode(164, 2615, 9);
        }

        public static string Text165()
        {
            return strings[165] ?? Decode(165, 2624, 10);
        }

        public static string Text166()
        {
            return strings[166] ?? Decode(166, 2634, 10);
        }

        public static string Text167()
        {
            return strings[167] ?? Decode(167, 2644, 10);
        }

        public static string Text168()
        {
            return strings[168] ?? Decode(168, 2654, 6);
        }

        public static string Text169()
        {
            return strings[169] ?? Decode(169, 2660, 7);
        }

        public static string Text170()
        {
            return strings[170] ?? Decode(170, 2667, 10);
        }

        public static string Text171()
        {
            return strings[171] ?? Decode(171, 2677, 15);
        }

        /// <summary>
        /// Text172 reads four bytes at 2692, Text171's 2677 plus 15. Text173's three bytes then
        /// start at 2696, and Text174 starts at 2699.
        /// </summary>
        public static string Text172()
        {
            return strings[172] ?? Decode(172, 2692, 4);
        }

        public static string Text173()
        {
            return strings[173] ?? Decode(173, 2696, 3);
        }

        public static string Text174()
        {
            return strings[174] ?? Decode(174, 2699, 10);
        }

        public static string Text175()
        {
            return strings[175] ?? Decode(175, 2709, 6);
        }

        public static string Text176()
        {
            return strings[176] ?? Decode(176, 2715, 3);
        }

        public static string Text177()
        {
            return strings[177] ?? Decode(177, 2718, 5);
        }

        public static string Text178()
        {
            return strings[178] ?? Decode(178, 2723, 4);
        }

        public static string Text179()
        {
            return strings[179] ?? Decode(179, 2727, 6);
        }

        public static string Text180()
        {
            return strings[180] ?? Decode(180, 2733, 9);
        }

        public static string Text181()
        {
            return strings[181] ?? Decode(181, 2742, 8);
        }

        public static string Text182()
        {
            return strings[182] ?? Decode(182, 2750, 10);
        }

        public static string Text183()
        {
            return strings[183] ?? Decode(183, 2760, 12);
        }

        public static string Text184()
        {
            return strings[184] ?? Decode(184, 2772, 6);
        }

        /// <summary>
        /// Text185 starts at 2778, Text184's 2772 plus six bytes, and spans 13 bytes.
        /// </summary>
        public static string Text185()
        {
            return strings[185] ?? Decode(185, 2778, 13);
        }

        public static string Text186()
        {
            return strings[186] ?? Decode(186, 2791, 10);
        }

        public static string Text187()
        {
            return strings[187] ?? Decode(187, 2801, 12);
        }

        public static string Text188()
        {
            return strings[188] ?? Decode(188, 2813, 8);
        }

        public static string Text189()
        {
            return strings[189] ?? Decode(189, 2821, 7);
        }

        public static string Text190()
        {
            return strings[190] ?? Decode(190, 2828, 5);
        }

        public static string Text191()
        {
            return strings[191] ?? Decode(191, 2833, 11);
        }

        public static string Text192()
        {
            return strings[192] ?? Decode(192, 2844, 8);
        }

        public static string Text193()
        {
            return strings[193] ?? Decode(193, 2852, 7);
        }

        public static string Text194()
        {
            return strings[194] ?? Decode(194, 2859, 11);
        }

        public static string Text195()
        {
            return strings[195] ?? Decode(195, 2870, 10);
        }

        public static string Text196()
        {
            return strings[196] ?? Decode(196, 2880, 5);
        }

        public static string Text197()
        {
            return strings[197] ?? Decode(197, 2885, 6);
        }

        public static string Text198()
        {
            return strings[198] ?? Decode(198, 2891, 7);
        }

        public static string Text199()
        {
            return strings[199] ?? Decode(199, 2898, 6);
        }

        /// <summary>
        /// 2898 + 6 = 2904 places Text200 straight after Text199; its nine bytes end at 2912.
        /// </summary>
        public static string Text200()
        {
            return strings[200] ?? Decode(200, 2904, 9);
        }

        public static string Text201()
        {
            return strings[201] ?? Decode(201, 2913, 7);
        }

        public static string Text202()
        {
            return strings[202] ?? Decode(202, 2920, 10);
        }

        public static string Text203()
        {
            return strings[203] ?? Decode(203, 2930, 6);
        }

        public static string Text204()
        {
            return strings[204] ?? Decode(204, 2936, 9);
        }

        public static string Text205()
        {
            return strings[205] ?? Decode(205, 2945, 13);
        }

        public static string Text206()
        {
            return strings[206] ?? Decode(206, 2958, 4);
        }

        public static string Text207()
        {
            return strings[207] ?? Decode(207, 2962, 8);
        }

        public static string Text208()
        {
            return strings[208] ?? Decode(208, 2970, 6);
        }

        public static string Text209()
        {
            return strings[209] ?? Decode(209, 2976, 10);
        }

        public static string Text210()
        {
            return strings[210] ?? Decode(210, 2986, 11);
        }

        public static string Text211()
        {
            return strings[211] ?? Decode(211, 2997, 4);
        }

        public static string Text212()
        {
            return strings[212] ?? Decode(212, 3001, 8);
        }

        public static string Text213()
        {
            return strings[213] ?? Decode(213, 3009, 7);
        }

        public static string Text214()
        {
            return strings[214] ?? Decode(214, 3016, 5);
        }

        public static string Text215()
        {
            return strings[215] ?? Decode(215, 3021, 6);
        }

        public static string Text216()
        {
            return strings[216] ?? Decode(216, 3027, 9);
        }

        public static string Text217()
        {
            return strings[217] ?? Decode(217, 3036, 7);
        }

        public static string Text218()
        {
            return strings[218] ?? Decode(218, 3043, 10);
        }

        public static string Text219()
        {
            return strings[219] ?? Decode(219, 3053, 7);
        }

        /// <summary>
        /// Text220 reads six bytes at 3060, where Text219's seven bytes from 3053 end.
        /// </summary>
        public static string Text220()
        {
            return strings[220] ?? Decode(220, 3060, 6);
        }

        public static string Text221()
        {
            return strings[221] ?? Decode(221, 3066, 7);
        }

        public static string Text222()
        {
            return strings[222] ?? Decode(222, 3073, 11);
        }

        public static string Text223()
        {
            return strings[223] ?? Decode(223, 3084, 11);
        }

        public static string Text224()
        {
            return strings[224] ?? Decode(224, 3095, 7);
        }

        public static string Text225()
        {
            return strings[225] ?? Decode(225, 3102, 7);
        }

        public static string Text226()
        {
            return strings[226] ?? Decode(226, 3109, 12);
        }

        public static string Text227()
        {
            return strings[227] ?? Decode(227, 3121, 11);
        }

        public static string Text228()
        {
            return strings[228] ?? Decode(228, 3132, 9);
        }

        public static string Text229()
        {
            return strings[229] ?? Decode(229, 3141, 12);
        }

        public static string Text230()
        {
            return strings[230] ?? Decode(230, 3153, 12);
        }

        public static string Text231()
        {
            return strings[231] ?? Decode(231, 3165, 8);
        }

        public static string Text232()
        {
            return strings[232] ?? Decode(232, 3173, 9);
        }

        public static string Text233()
        {
            return strings[233] ?? Decode(233, 3182, 11);
        }

        public static string Text234()
        {
            return strings[234] ?? Decode(234, 3193, 6);
        }

        public static string Text235()
        {
            return strings[235] ?? Decode(235, 3199, 5);
        }

        public static string Text236()
        {
            return strings[236] ?? Decode(236, 3204, 7);
        }

        public static string Text237()
        {
            return strings[237] ?? Decode(237, 3211, 6);
        }

        public static string Text238()
        {
            return strings[238] ?? Decode(238, 3217, 10);
        }

        public static string Text239()
        {
            return strings[239] ?? Decode(239, 3227, 7);
        }

        public static string Text240()
        {
            return strings[240] ?? Decode(240, 3234, 10);
        }

        public static string Text241()
        {
            return strings[241] ?? Decode(241, 3244, 10);
        }

        public static string Text242()
        {
            return strings[242] ?? Decode(242, 3254, 13);
        }

        /// <summary>
        /// Text243 spans 15 bytes from 3267 (3254 + 13) through 3281, and Text244 begins at 3282.
        /// </summary>
        public static string Text243()
        {
            return strings[243] ?? Decode(243, 3267, 15);
        }

        public static string Text244()
        {
            return strings[244] ?? Decode(244, 3282, 12);
        }

        public static string Text245()
        {
            return strings[245] ?? Decode(245, 3294, 12);
        }

        public static string Text246()
        {
            return strings[246] ?? Decode(246, 3306, 8);
        }

        public static string Text247()
        {
            return strings[247] ?? Decode(247, 3314, 12);
        }

        public static string Text248()
        {
            return strings[248] ?? Decode(248, 3326, 8);
        }

        /// <summary>
        /// Text249 takes 17 bytes at 3334, which is 3326 + 8. It ends at 3350, so Text250 starts at
        /// 3351.
        /// </summary>
        public static string Text249()
        {
            return strings[249] ?? Decode(249, 3334, 17);
        }

        public static string Text250()
        {
            return strings[250] ?? Decode(250, 3351, 14);
        }

        public static string Text251()
        {
            return strings[251] ?? Decode(251, 3365, 13);
        }

        public static string Text252()
        {
            return strings[252] ?? Decode(252, 3378, 5);
        }

        public static string Text253()
        {
            return strings[253] ?? Decode(253, 3383, 6);
        }

        public static string Text254()
        {
            return strings[254] ?? Decode(254, 3389, 4);
        }

        public static string Text255()
        {
            return strings[255] ?? Decode(255, 3393, 5);
        }

        public static string Text256()
        {
            return strings[256] ?? Decode(256, 3398, 8);
        }

        public static string Text257()
        {
            return strings[257] ?? Decode(257, 3406, 7);
        }

        public static string Text258()
        {
            return strings[258] ?? Decode(258, 3413, 5);
        }

        public static string Text259()
        {
            return strings[259] ?? Decode(259, 3418, 8);
        }

        /// <summary>
        /// Text260 begins at 3426, Text259's 3418 plus eight bytes, and reads twelve.
        /// </summary>
        public static string Text260()
        {
            return strings[260] ?? Decode(260, 3426, 12);
        }

        public static string Text261()
        {
            return strings[261] ?? Decode(261, 3438, 8);
        }

        public static string Text262()
        {
            return strings[262] ?? Decode(262, 3446, 14);
        }

        public static string Text263()
        {
            return strings[263] ?? Decode(263, 3460, 13);
        }

        public static string Text264()
        {
            return strings[264] ?? Decode(264, 3473, 15);
        }

        public static string Text265()
        {
            return strings[265] ?? Decode(265, 3488, 9);
        }

        public static string Text266()
        {
            return strings[266] ?? Decode(266, 3497, 10);
        }

        public static string Text267()
        {
            return strings[267] ?? Decode(267, 3507, 13);
        }

        public static string Text268()
        {
            return strings[268] ?? Decode(268, 3520, 10);
        }

        public static string Text269()
        {
            return strings[269] ?? Decode(269, 3530, 11);
        }

        public static string Text270()
        {
            return strings[270] ?? Decode(270, 3541, 12);
        }

        public static string Text271()
        {
            return strings[271] ?? Decode(271, 3553, 10);
        }

        /// <summary>
        /// Text272's 14 bytes from 3563 (3553 + 10) end at 3576, so Text273 starts at 3577.
        /// </summary>
        public static string Text272()
        {
            return strings[272] ?? Decode(272, 3563, 14);
        }

        public static string Text273()
        {
            return strings[273] ?? Decode(273, 3577, 4);
        }

        public static string Text274()
        {
            return strings[274] ?? Decode(274, 3581, 10);
        }

        public static string Text275()
        {
            return strings[275] ?? Decode(275, 3591, 5);
        }

        public static string Text276()
        {
            return strings[276] ?? Decode(276, 3596, 8);
        }

        public static string Text277()
        {
            return strings[277] ?? Decode(277, 3604, 4);
        }

        public static string Text278()
        {
            return strings[278] ?? Decode(278, 3608, 10);
        }

        public static string Text279()
        {
            return strings[279] ?? Decode(279, 3618, 7);
        }

        public static string Text280()
        {
            return strings[280] ?? Decode(280, 3625, 7);
        }

        /// <summary>
        /// Text281 reads 16 bytes from 3632, Text280's 3625 plus seven, and Text282 picks up at
        /// 3648.
        /// </summary>
        public static string Text281()
        {
            return strings[281] ?? Decode(281, 3632, 16);
        }

        public static string Text282()
        {
            return strings[282] ?? Decode(282, 3648, 13);
        }

        public static string Text283()
        {
            return strings[283] ?? Decode(283, 3661, 10);
        }

        public static string Text284()
        {
            return strings[284] ?? Decode(284, 3671, 12);
        }

        /// <summary>
        /// 3671 + 12 = 3683 is Text285's start. Its 17 bytes run through 3699, and Text286 starts
        /// at 3700.
        /// </summary>
        public static string Text285()
        {
            return strings[285] ?? Decode(285, 3683, 17);
        }

        public static string Text286()
        {
            return strings[286] ?? Decode(286, 3700, 14);
        }

        public static string Text287()
        {
            return strings[287] ?? Decode(287, 3714, 5);
        }

        public static string Text288()
        {
            return strings[288] ?? Decode(288, 3719, 6);
        }

        public static string Text289()
        {
            return strings[289] ?? Decode(289, 3725, 9);
        }

        public static string Text290()
        {
            return strings[290] ?? Decode(290, 3734, 7);
        }

        public static string Text291()
        {
            return strings[291] ?? Decode(291, 3741, 7);
        }

        public static string Text292()
        {
            return strings[292] ?? Decode(292, 3748, 11);
        }

        public static string Text293()
        {
            return strings[293] ?? Decode(293, 3759, 12);
        }

        public static string Text294()
        {
            return strings[294] ?? Decode(294, 3771, 5);
        }

        public static string Text295()
        {
            return strings[295] ?? Decode(295, 3776, 10);
        }

        public static string Text296()
        {
            return strings[296] ?? Decode(296, 3786, 9);
        }

        public static string Text297()
        {
            return strings[297] ?? Decode(297, 3795, 12);
        }

        public static string Text298()
        {
            return strings[298] ?? Decode(298, 3807, 7);
        }

        public static string Text299()
        {
            return strings[299] ?? Decode(299, 3814, 10);
        }

        /// <summary>
        /// Text300 starts at 3824, where Text299's ten bytes from 3814 end.
        /// </summary>
        public static string Text300()
        {
            return strings[300] ?? Decode(300, 3824, 11);
        }

        public static string Text301()
        {
            return strings[301] ?? Decode(301, 3835, 12);
        }

        public static string Text302()
        {
            return strings[302] ?? Decode(302, 3847, 12);
        }

        public static string Text303()
        {
            return strings[303] ?? Decode(303, 3859, 8);
        }

        public static string Text304()
        {
            return strings[304] ?? Decode(304, 3867, 7);
        }

        public static string Text305()
        {
            return strings[305] ?? Decode(305, 3874, 8);
        }

        /// <summary>
        /// Text306 reads 26 bytes from 3882 (3874 + 8), and Text307 resumes at 3908, which is 3882
        /// + 26.
        /// </summary>
        public static string Text306()
        {
            return strings[306] ?? Decode(306, 3882, 26);
        }

        public static string Text307()
        {
            return strings[307] ?? Decode(307, 3908, 8);
        }

        public static string Text308()
        {
            return strings[308] ?? Decode(308, 3916, 10);
        }

        public static string Text309()
        {
            return strings[309] ?? Decode(309, 3926, 4);
        }

        public static string Text310()
        {
            return strings[310] ?? Decode(310, 3930, 8);
        }

        public static string Text311()
        {
            return strings[311] ?? Decode(311, 3938, 5);
        }

        public static string Text312()
        {
            return strings[312] ?? Decode(312, 3943, 7);
        }

        public static string Text313()
        {
            return strings[313] ?? Decode(313, 3950, 8);
        }

        public static string Text314()
        {
            return strings[314] ?? Decode(314, 3958, 7);
        }

        public static string Text315()
        {
            return strings[315] ?? Decode(315, 3965, 13);
        }

        /// <summary>
        /// 3965 + 13 = 3978 gives Text316's start; its 33 bytes run through 4010, and Text317
        /// begins at 4011.
        /// </summary>
        public static string Text316()
        {
            return strings[316] ?? Decode(316, 3978, 33);
        }

        public static string Text317()
        {
            return strings[317] ?? Decode(317, 4011, 38);
        }

        public static string Text318()
        {
            return strings[318] ?? Decode(318, 4049, 41);
        }

        /// <summary>
        /// Text319 reads eleven bytes at 4090, which is Text318's 4049 plus 41.
        /// </summary>
        public static string Text319()
        {
            return strings[319] ?? Decode(319, 4090, 11);
        }

        public static string Text320()
        {
            return strings[320] ?? Decode(320, 4101, 46);
        }

        public static string Text321()
        {
            return strings[321] ?? Decode(321, 4147, 40);
        }

        public static string Text322()
        {
            return strings[322] ?? Decode(322, 4187, 15);
        }

        /// <summary>
        /// Text323 is a one-byte slice at 4202 (4187 + 15). A single byte decodes to one character:
        /// the byte itself if it is below 0x80, otherwise U+FFFD, because a lone byte at or above
        /// 0x80 is not a complete UTF-8 sequence.
        /// </summary>
        public static string Text323()
        {
            return strings[323] ?? Decode(323, 4202, 1);
        }

        /// <summary>
        /// Text324 sits at 4203, immediately after Text323, so Text323, Text324 and Text325 occupy
        /// the three consecutive bytes 4202, 4203 and 4204.
        /// </summary>
        public static string Text324()
        {
            return strings[324] ?? Decode(324, 4203, 1);
        }

        public static string Text325()
        {
            return strings[325] ?? Decode(325, 4204, 1);
        }

        /// <summary>
        /// Text326 resumes at 4205, after the three single-byte entries, and takes five bytes.
        /// </summary>
        public static string Text326()
        {
            return strings[326] ?? Decode(326, 4205, 5);
        }

        public static string Text327()
        {
            return strings[327] ?? Decode(327, 4210, 1);
        }

        public static string Text328()
        {
            return strings[328] ?? Decode(328, 4211, 1);
        }

        public static string Text329()
        {
            return strings[329] ?? Decode(329, 4212, 5);
        }

        public static string Text330()
        {
            return strings[330] ?? Decode(330, 4217, 4);
        }

        public static string Text331()
        {
            return strings[331] ?? Decode(331, 4221, 4);
        }

        /// <summary>
        /// Decode(332, 4225, 0) has a count of zero, so it returns an empty string. That string is
        /// not null, so it is cached like any other value and later calls skip decoding. Because it
        /// consumes no bytes, Text333 starts at the same offset, 4225, which is Text331's 4221 plus
        /// four.
        /// </summary>
        public static string Text332()
        {
            return strings[332] ?? Decode(332, 4225, 0);
        }

        /// <summary>
        /// Text333 shares offset 4225 with Text332 without overlapping, since a zero-length range
        /// covers no bytes; Text333 covers 4225 through 4227.
        /// </summary>
        public static string Text333()
        {
            return strings[333] ?? Decode(333, 4225, 3);
        }

        public static string Text334()
        {
            return strings[334] ?? Decode(334, 4228, 4);
        }

        public static string Text335()
        {
            return strings[335] ?? Decode(335, 4232, 4);
        }

        public static string Text336()
        {
            return strings[336] ?? Decode(336, 4236, 4);
        }

        public static string Text337()
        {
            return strings[337] ?? Decode(337, 4240, 5);
        }

        /// <summary>
        /// Text338 reads 43 bytes from 4245 (4240 + 5), ending before 4288, where Text339 begins.
        /// </summary>
        public static string Text338()
        {
            return strings[338] ?? Decode(338, 4245, 43);
        }

        public static string Text339()
        {
            return strings[339] ?? Decode(339, 4288, 5);
        }

        /// <summary>
        /// The longest slice in this class: 327 bytes from 4293 (4288 + 5) through 4619. Caching
        /// matters most here, since later calls return the stored string instead of decoding the
        /// whole range again.
        /// </summary>
        public static string Text340()
        {
            return strings[340] ?? Decode(340, 4293, 327);
        }

        /// <summary>
        /// 4293 + 327 = 4620 is where Text341 starts. Its 208 bytes end at 4827, so Text342 begins
        /// at 4828.
        /// </summary>
        public static string Text341()
        {
            return strings[341] ?? Decode(341, 4620, 208);
        }

        public static string Text342()
        {
            return strings[342] ?? Decode(342, 4828, 8);
        }

        public static string Text343()
        {
            return strings[343] ?? Decode(343, 4836, 23);
        }

        public static string Text344()
        {
            return strings[344] ?? Decode(344, 4859, 16);
        }

        /// <summary>
        /// Text345 is a single byte at 4875, which is Text344's 4859 plus 16.
        /// </summary>
        public static string Text345()
        {
            return strings[345] ?? Decode(345, 4875, 1);
        }

        public static string Text346()
        {
            return strings[346] ?? Decode(346, 4876, 29);
        }

        public static string Text347()
        {
            return strings[347] ?? Decode(347, 4905, 37);
        }

        /// <summary>
        /// Text348, Text349 and Text350 are each 39 bytes, at 4942, 4981 and 5020; each offset is
        /// the previous one plus 39.
        /// </summary>
        public static string Text348()
        {
            return strings[348] ?? Decode(348, 4942, 39);
        }

        public static string Text349()
        {
            return strings[349] ?? Decode(349, 4981, 39);
        }

        public static string Text350()
        {
            return strings[350] ?? Decode(350, 5020, 39);
        }

        public static string Text351()
        {
            return strings[351] ?? Decode(351, 5059, 24);
        }

        public static string Text352()
        {
            return strings[352] ?? Decode(352, 5083, 26);
        }

        /// <summary>
        /// Text353 takes 45 bytes from 5109, Text352's 5083 plus 26, and Text354 begins at 5154.
        /// </summary>
        public static string Text353()
        {
            return strings[353] ?? Decode(353, 5109, 45);
        }

        public static string Text354()
        {
            return strings[354] ?? Decode(354, 5154, 6);
        }

        public static string Text355()
        {
            return strings[355] ?? Decode(355, 5160, 9);
        }

        public static string Text356()
        {
            return strings[356] ?? Decode(356, 5169, 14);
        }

        public static string Text357()
        {
            return strings[357] ?? Decode(357, 5183, 3);
        }

        public static string Text358()
        {
            return strings[358] ?? Decode(358, 5186, 6);
        }

        /// <summary>
        /// Text359 is a single byte at 5192, where Text358's six bytes from 5186 end.
        /// </summary>
        public static string Text359()
        {
            return strings[359] ?? Decode(359, 5192, 1);
        }

        public static string Text360()
        {
            return strings[360] ?? Decode(360, 5193, 6);
        }

        public static string Text361()
        {
            return strings[361] ?? Decode(361, 5199, 20);
        }

        /// <summary>
        /// Text362 reads two bytes at 5219 (5199 + 20). A valid two-byte UTF-8 sequence decodes to
        /// one character, so this string can be one character long as well as two.
        /// </summary>
        public static string Text362()
        {
            return strings[362] ?? Decode(362, 5219, 2);
        }

        public static string Text363()
        {
            return strings[363] ?? Decode(363, 5221, 12);
        }

        public static string Text364()
        {
            return strings[364] ?? Decode(364, 5233, 4);
        }

        public static string Text365()
        {
            return strings[365] ?? Decode(365, 5237, 20);
        }

        public static string Text366()
        {
            return strings[366] ?? Decode(366, 5257, 15);
        }

        public static string Text367()
        {
            return strings[367] ?? Decode(367, 5272, 42);
        }

        public static string Text368()
        {
            return strings[368] ?? Decode(368, 5314, 9);
        }

        public static string Text369()
        {
            return strings[369] ?? Decode(369, 5323, 12);
        }

        public static string Text370()
        {
            return strings[370] ?? Decode(370, 5335, 9);
        }

        public static string Text371()
        {
            return strings[371] ?? Decode(371, 5344, 7);
        }

        public static string Text372()
        {
            return strings[372] ?? Decode(372, 5351, 7);
        }

        public static string Text373()
        {
            return strings[373] ?? Decode(373, 5358, 7);
        }

        /// <summary>
        /// Text374 spans 41 bytes from 5365 (5358 + 7), and Text375's two bytes follow at 5406.
        /// </summary>
        public static string Text374()
        {
            return strings[374] ?? Decode(374, 5365, 41);
        }

        public static string Text375()
        {
            return strings[375] ?? Decode(375, 5406, 2);
        }

        public static string Text376()
        {
            return strings[376] ?? Decode(376, 5408, 8);
        }

        /// <summary>
        /// Text377 through Text380 sit end to end: 5416 + 39 = 5455, 5455 + 32 = 5487, 5487 + 45 =
        /// 5532, and 5532 + 41 = 5573, the offset of Text381.
        /// </summary>
        public static string Text377()
        {
            return strings[377] ?? Decode(377, 5416, 39);
        }

        public static string Text378()
        {
            return strings[378] ?? Decode(378, 5455, 32);
        }

        public static string Text379()
        {
            return strings[379] ?? Decode(379, 5487, 45);
        }

        public static string Text380()
        {
            return strings[380] ?? Decode(380, 5532, 41);
        }

        public static string Text381()
        {
            return strings[381] ?? Decode(381, 5573, 4);
        }

        public static string Text382()
        {
            return strings[382] ?? Decode(382, 5577, 19);
        }

        public static string Text383()
        {
            return strings[383] ?? Decode(383, 5596, 7);
        }

        /// <summary>
        /// Text384 reads 59 bytes from 5603 (5596 + 7) through 5661, and Text385 starts at 5662.
        /// </summary>
        public static string Text384()
        {
            return strings[384] ?? Decode(384, 5603, 59);
        }

        public static string Text385()
        {
            return strings[385] ?? Decode(385, 5662, 7);
        }

        /// <summary>
        /// Text386 at 5669 (5662 + 7) takes 38 bytes. Text387's 29 bytes then start at 5707, and
        /// Text388's 40 bytes start at 5736, ending at 5775.
        /// </summary>
        public static string Text386()
        {
            return strings[386] ?? Decode(386, 5669, 38);
        }

        public static string Text387()
        {
            return strings[387] ?? Decode(387, 5707, 29);
        }

        public static string Text388()
        {
            return strings[388] ?? Decode(388, 5736, 40);
        }

        public static string Text389()
        {
            return strings[389] ?? Decode(389, 5776, 4);
        }

        public static string Text390()
        {
            return strings[390] ?? Decode(390, 5780, 7);
        }

        public static string Text391()
        {
            return strings[391] ?? Decode(391, 5787, 7);
        }

        public static string Text392()
        {
            return strings[392] ?? Decode(392, 5794, 6);
        }

        public static string Text393()
        {
            return strings[393] ?? Decode(393, 5800, 7);
        }

        /// <summary>
        /// Text394 and Text395 are 38 bytes each, at 5807 (5800 + 7) and 5845 (5807 + 38).
        /// </summary>
        public static string Text394()
        {
            return strings[394] ?? Decode(394, 5807, 38);
        }

        public static string Text395()
        {
            return strings[395] ?? Decode(395, 5845, 38);
        }

        /// <summary>
        /// The last accessor: 5883 is Text395's 5845 plus 38, and these 17 bytes end at 5899. This
        /// is the range that sets the minimum sizes of 5900 bytes for Utf8Data and 397 slots for
        /// strings. A new entry placed after it would start at byte 5900 and use slot 397, and both
        /// arrays would need to grow to match.
        /// </summary>
        public static string Text396()
        {
            return strings[396] ?? Decode(396, 5883, 17);
        }
    }
}
