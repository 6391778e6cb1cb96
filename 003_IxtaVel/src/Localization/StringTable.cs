namespace Localization;

// The program's text table. Its bytes are not in the repository: CachedStrings must be filled
// before any accessor runs, and each accessor returns its own slot.
internal static class StringTable
{
    /// <summary>One slot per accessor, indexed by the accessor's number.</summary>
    internal static string[] CachedStrings = [];

    public static string GetString40()
    {
        return CachedStrings[40];
    }

    public static string GetString41()
    {
        return CachedStrings[41];
    }

    public static string GetString42()
    {
        return CachedStrings[42];
    }

    public static string GetString43()
    {
        return CachedStrings[43];
    }

    public static string GetString44()
    {
        return CachedStrings[44];
    }

    public static string GetString45()
    {
        return CachedStrings[45];
    }

    public static string GetString46()
    {
        return CachedStrings[46];
    }

    public static string GetString47()
    {
        return CachedStrings[47];
    }

    public static string GetString48()
    {
        return CachedStrings[48];
    }

    public static string GetString49()
    {
        return CachedStrings[49];
    }

    public static string GetString50()
    {
        return CachedStrings[50];
    }

    public static string GetString51()
    {
        return CachedStrings[51];
    }

    public static string GetString52()
    {
        return CachedStrings[52];
    }

    public static string GetString53()
    {
        return CachedStrings[53];
    }

    public static string GetString54()
    {
        return CachedStrings[54];
    }

    public static string GetString55()
    {
        return CachedStrings[55];
    }

    public static string GetString56()
    {
        return CachedStrings[56];
    }

    public static string GetString57()
    {
        return CachedStrings[57];
    }

    public static string GetString58()
    {
        return CachedStrings[58];
    }

    public static string GetString59()
    {
        return CachedStrings[59];
    }

    public static string GetString60()
    {
        return CachedStrings[60];
    }

    public static string GetString61()
    {
        return CachedStrings[61];
    }

    public static string GetString62()
    {
        return CachedStrings[62];
    }

    public static string GetString63()
    {
        return CachedStrings[63];
    }

    public static string GetString64()
    {
        return CachedStrings[64];
    }

    public static string GetString65()
    {
        return CachedStrings[65];
    }

    public static string GetString66()
    {
        return CachedStrings[66];
    }

    public static string GetString67()
    {
        return CachedStrings[67];
    }

    public static string GetString68()
    {
        return CachedStrings[68];
    }

    public static string GetString69()
    {
        return CachedStrings[69];
    }

    public static string GetString70()
    {
        return CachedStrings[70];
    }

    public static string GetString71()
    {
        return CachedStrings[71];
    }

    public static string GetString72()
    {
        return CachedStrings[72];
    }

    public static string GetString73()
    {
        return CachedStrings[73];
    }

    public static string GetString74()
    {
        return CachedStrings[74];
    }

    public static string GetString75()
    {
        return CachedStrings[75];
    }

    public static string GetString76()
    {
        return CachedStrings[76];
    }

    public static string GetString77()
    {
        return CachedStrings[77];
    }

    public static string GetString78()
    {
        return CachedStrings[78];
    }

    public static string GetString79()
    {
        return CachedStrings[79];
    }

    public static string GetString80()
    {
        return CachedStrings[80];
    }

    public static string GetString81()
    {
        return CachedStrings[81];
    }

    public static string GetString82()
    {
        return CachedStrings[82];
    }

    public static string GetString83()
    {
        return CachedStrings[83];
    }

    public static string GetString84()
    {
        return CachedStrings[84];
    }

    public static string GetString85()
    {
        return CachedStrings[85];
    }

    public static string GetString86()
    {
        return CachedStrings[86];
    }

    public static string GetString87()
    {
        return CachedStrings[87];
    }

    public static string GetString88()
    {
        return CachedStrings[88];
    }

    public static string GetString89()
    {
        return CachedStrings[89];
    }

    public static string GetString90()
    {
        return CachedStrings[90];
    }

    public static string GetString91()
    {
        return CachedStrings[91];
    }

    public static string GetString92()
    {
        return CachedStrings[92];
    }

    public static string GetString93()
    {
        return CachedStrings[93];
    }

    public static string GetString94()
    {
        return CachedStrings[94];
    }

    public static string GetString95()
    {
        return CachedStrings[95];
    }

    public static string GetString96()
    {
        return CachedStrings[96];
    }

    public static string GetString97()
    {
        return CachedStrings[97];
    }

    public static string GetString98()
    {
        return CachedStrings[98];
    }

    public static string GetString99()
    {
        return CachedStrings[99];
    }

    public static string GetString100()
    {
        return CachedStrings[100];
    }

    public static string GetString101()
    {
        return CachedStrings[101];
    }

    public static string GetString102()
    {
        return CachedStrings[102];
    }

    public static string GetString103()
    {
        return CachedStrings[103];
    }

    public static string GetString104()
    {
        return CachedStrings[104];
    }

    public static string GetString105()
    {
        return CachedStrings[105];
    }

    public static string GetString106()
    {
        return CachedStrings[106];
    }

    public static string GetString107()
    {
        return CachedStrings[107];
    }

    public static string GetString108()
    {
        return CachedStrings[108];
    }

    public static string GetString109()
    {
        return CachedStrings[109];
    }

    public static string GetString110()
    {
        return CachedStrings[110];
    }

    public static string GetString111()
    {
        return CachedStrings[111];
    }

    public static string GetString112()
    {
        return CachedStrings[112];
    }

    public static string GetString113()
    {
        return CachedStrings[113];
    }

    public static string GetString114()
    {
        return CachedStrings[114];
    }

    public static string GetString115()
    {
        return CachedStrings[115];
    }

    public static string GetString116()
    {
        return CachedStrings[116];
    }

    public static string GetString117()
    {
        return CachedStrings[117];
    }

    public static string GetString118()
    {
        return CachedStrings[118];
    }

    public static string GetString119()
    {
        return CachedStrings[119];
    }

    public static string GetString120()
    {
        return CachedStrings[120];
    }

    public static string GetString121()
    {
        return CachedStrings[121];
    }

    public static string GetString122()
    {
        return CachedStrings[122];
    }

    public static string GetString123()
    {
        return CachedStrings[123];
    }

    public static string GetString124()
    {
        return CachedStrings[124];
    }

    public static string GetString125()
    {
        return CachedStrings[125];
    }

    public static string GetString126()
    {
        return CachedStrings[126];
    }

    public static string GetString127()
    {
        return CachedStrings[127];
    }

    public static string GetString128()
    {
        return CachedStrings[128];
    }

    public static string GetString129()
    {
        return CachedStrings[129];
    }

    public static string GetString130()
    {
        return CachedStrings[130];
    }

    public static string GetString131()
    {
        return CachedStrings[131];
    }

    public static string GetString132()
    {
        return CachedStrings[132];
    }

    public static string GetString133()
    {
        return CachedStrings[133];
    }

    public static string GetString134()
    {
        return CachedStrings[134];
    }

    public static string GetString135()
    {
        return CachedStrings[135];
    }

    public static string GetString136()
    {
        return CachedStrings[136];
    }

    public static string GetString137()
    {
        return CachedStrings[137];
    }

    public static string GetString138()
    {
        return CachedStrings[138];
    }

    public static string GetString139()
    {
        return CachedStrings[139];
    }

    public static string GetString140()
    {
        return CachedStrings[140];
    }

    public static string GetString141()
    {
        return CachedStrings[141];
    }

    public static string GetString142()
    {
        return CachedStrings[142];
    }

    public static string GetString143()
    {
        return CachedStrings[143];
    }

    public static string GetString144()
    {
        return CachedStrings[144];
    }

    public static string GetString145()
    {
        return CachedStrings[145];
    }

    public static string GetString146()
    {
        return CachedStrings[146];
    }

    public static string GetString147()
    {
        return CachedStrings[147];
    }

    public static string GetString148()
    {
        return CachedStrings[148];
    }

    public static string GetString149()
    {
        return CachedStrings[149];
    }

    public static string GetString150()
    {
        return CachedStrings[150];
    }

    public static string GetString156()
    {
        return CachedStrings[156];
    }

    public static string GetString172()
    {
        return CachedStrings[172];
    }

    public static string GetString173()
    {
        return CachedStrings[173];
    }

    public static string GetString174()
    {
        return CachedStrings[174];
    }

    public static string GetString175()
    {
        return CachedStrings[175];
    }

    public static string GetString176()
    {
        return CachedStrings[176];
    }

    public static string GetString177()
    {
        return CachedStrings[177];
    }

    public static string GetString178()
    {
        return CachedStrings[178];
    }

    public static string GetString179()
    {
        return CachedStrings[179];
    }

    public static string GetString180()
    {
        return CachedStrings[180];
    }

    public static string GetString181()
    {
        return CachedStrings[181];
    }

    public static string GetString182()
    {
        return CachedStrings[182];
    }

    public static string GetString183()
    {
        return CachedStrings[183];
    }

    public static string GetString184()
    {
        return CachedStrings[184];
    }

    public static string GetString185()
    {
        return CachedStrings[185];
    }

    public static string GetString186()
    {
        return CachedStrings[186];
    }

    public static string GetString197()
    {
        return CachedStrings[197];
    }

    public static string GetString198()
    {
        return CachedStrings[198];
    }

    public static string GetString199()
    {
        return CachedStrings[199];
    }

    public static string GetString200()
    {
        return CachedStrings[200];
    }

    public static string GetString201()
    {
        return CachedStrings[201];
    }
}
