/*
 * Gives each app text a named accessor that returns one fixed slot of a shared string array, slots
 * 0 through 626 in declaration order. No accessor keeps a copy: each call reads CachedStrings
 * afresh, so whatever array is assigned there governs every later call. With the array as
 * initialized, any accessor throws IndexOutOfRangeException. An assigned array must hold at least
 * 627 entries for all accessors to return.
 */
namespace IxtaVel.App.Resources;

// Hidden-text accessors of the app. The table's bytes are not in the repository: each accessor
// returns only its own slot of CachedStrings, which nothing in the repository fills.
internal static class AppText
{
    /// <summary>
    /// The field is not readonly, so the whole table is replaced by assignment. Elements come back
    /// exactly as stored, with no null check or fallback, so a null or short table surfaces at the
    /// caller. Each text's position must match the literal index in its accessor. For example, a
    /// 300-entry table serves slots 0 to 299, up to NoEpisodeCustomer, and NoEpisodeDev at slot 300
    /// throws.
    /// </summary>
    internal static string[] CachedStrings = [];

    /// <summary>
    /// Slot 0. Reading it from the initial empty array already throws.
    /// </summary>
    public static string AccountTabKey() => CachedStrings[0];

    /// <summary>
    /// BJ (slot 1) and Bj (slot 4) differ only in case and return different entries, so a call with
    /// the wrong case still compiles but returns the other text.
    /// </summary>
    public static string BJ() => CachedStrings[1];

    public static string BamLaiNeuMuonLam() => CachedStrings[2];

    public static string BanGoMotChuDeDe() => CachedStrings[3];

    public static string Bj() => CachedStrings[4];

    public static string Blank() => CachedStrings[5];

    public static string Bullet() => CachedStrings[6];

    public static string Bv() => CachedStrings[7];

    public static string BytesKey() => CachedStrings[8];

    /// <summary>
    /// CH reads slot 9 and Ch reads slot 12; only the case of the second letter tells them apart.
    /// </summary>
    public static string CH() => CachedStrings[9];

    public static string CaseFilePrefix() => CachedStrings[10];

    public static string CaseFileSuffix() => CachedStrings[11];

    public static string Ch() => CachedStrings[12];

    public static string ChannelProperty() => CachedStrings[13];

    public static string ChannelsSeparator() => CachedStrings[14];

    public static string ChayLenhClaude() => CachedStrings[15];

    public static string ChonFileNoiCuaGiong() => CachedStrings[16];

    public static string ChonFilePromptTBatDau() => CachedStrings[17];

    public static string ChooseUserDirTitle() => CachedStrings[18];

    public static string ChuaCoDanhMucLuu() => CachedStrings[19];

    public static string ChuaCoKetQua() => CachedStrings[20];

    public static string ClaudeInstallUrl() => CachedStrings[21];

    public static string ClaudeStatusPrefix() => CachedStrings[22];

    public static string ClaudeToiGoiYDangNhapNgay() => CachedStrings[23];

    public static string ClaudeVaChuaDangNhap() => CachedStrings[24];

    public static string CmdKey() => CachedStrings[25];

    public static string CopySeparator() => CachedStrings[26];

    public static string CoresClose() => CachedStrings[27];

    public static string CoresLabel() => CachedStrings[28];

    public static string CoresOpen() => CachedStrings[29];

    public static string Cr() => CachedStrings[30];

    public static string CreditSeparator() => CachedStrings[31];

    public static string CreditSuffix() => CachedStrings[32];

    public static string CreditsLeftPrefix() => CachedStrings[33];

    public static string CurrentTemplateCode() => CachedStrings[34];

    public static string CutEnd() => CachedStrings[35];

    public static string CutLimitKept() => CachedStrings[36];

    public static string CutLimitStart() => CachedStrings[37];

    public static string CutTotalKept() => CachedStrings[38];

    public static string CutTotalStart() => CachedStrings[39];

    /// <summary>
    /// DE through DV occupy slots 40 to 51, while the same letters with a lowercase second letter,
    /// De through Dv, sit at 65 to 81.
    /// </summary>
    public static string DE() => CachedStrings[40];

    public static string DF() => CachedStrings[41];

    public static string DG() => CachedStrings[42];

    public static string DH() => CachedStrings[43];

    public static string DI() => CachedStrings[44];

    public static string DJ() => CachedStrings[45];

    public static string DK() => CachedStrings[46];

    public static string DL() => CachedStrings[47];

    public static string DM() => CachedStrings[48];

    public static string DN() => CachedStrings[49];

    public static string DU() => CachedStrings[50];

    public static string DV() => CachedStrings[51];

    public static string DaBoGiongVuaHoc() => CachedStrings[52];

    public static string DaDoiSang() => CachedStrings[53];

    public static string DaDung() => CachedStrings[54];

    public static string DaDungGiongVuaHocLuu() => CachedStrings[55];

    public static string DaLuuGiongNay() => CachedStrings[56];

    public static string DaNapDeVaCuaBanBamLuu() => CachedStrings[57];

    public static string DaQuenGiongHocKhiBam() => CachedStrings[58];

    public static string DaVeGiaTriMacDinhConSua() => CachedStrings[59];

    public static string DangChay() => CachedStrings[60];

    public static string Dash() => CachedStrings[61];

    public static string DateFormat() => CachedStrings[62];

    public static string DateStampFormat() => CachedStrings[63];

    public static string Dd() => CachedStrings[64];

    public static string De() => CachedStrings[65];

    public static string DefaultChannelName() => CachedStrings[66];

    public static string DefaultTitle() => CachedStrings[67];

    public static string Df() => CachedStrings[68];

    public static string Dg() => CachedStrings[69];

    public static string Dh() => CachedStrings[70];

    public static string Di() => CachedStrings[71];

    public static string Dj() => CachedStrings[72];

    public static string Dk() => CachedStrings[73];

    public static string Dl() => CachedStrings[74];

    public static string Dm() => CachedStrings[75];

    public static string Dn() => CachedStrings[76];

    public static string DoneMark() => CachedStrings[77];

    public static string DownloadPrefix() => CachedStrings[78];

    public static string DownloadTitle() => CachedStrings[79];

    public static string DuToiDaChon() => CachedStrings[80];

    public static string Dv() => CachedStrings[81];

    public static string Dx() => CachedStrings[82];

    /// <summary>
    /// EC (slot 83), Ec (slot 96) and eC (slot 430) are three distinct entries whose names differ
    /// only by case.
    /// </summary>
    public static string EC() => CachedStrings[83];

    public static string ED() => CachedStrings[84];

    public static string EE() => CachedStrings[85];

    public static string EJ() => CachedStrings[86];

    public static string EK() => CachedStrings[87];

    public static string EL() => CachedStrings[88];

    public static string ET() => CachedStrings[89];

    public static string EU() => CachedStrings[90];

    public static string EV() => CachedStrings[91];

    public static string EW() => CachedStrings[92];

    public static string EX() => CachedStrings[93];

    public static string EY() => CachedStrings[94];

    public static string EZ() => CachedStrings[95];

    public static string Ec() => CachedStrings[96];

    public static string Ed() => CachedStrings[97];

    public static string Ee() => CachedStrings[98];

    public static string Ej() => CachedStrings[99];

    public static string Ek() => CachedStrings[100];

    public static string El() => CachedStrings[101];

    public static string EpisodeScriptTitle() => CachedStrings[102];

    public static string ErrorKey() => CachedStrings[103];

    public static string Es() => CachedStrings[104];

    public static string EstimateLabel() => CachedStrings[105];

    public static string EstimateSuffix() => CachedStrings[106];

    public static string Et() => CachedStrings[107];

    public static string Eu() => CachedStrings[108];

    public static string Ev() => CachedStrings[109];

    public static string Ew() => CachedStrings[110];

    public static string Ex() => CachedStrings[111];

    public static string Ey() => CachedStrings[112];

    public static string Ez() => CachedStrings[113];

    /// <summary>
    /// FA through FI are slots 114 to 122, and Fa through Fi follow at 123 to 131; the upper- and
    /// lower-case runs do not share entries.
    /// </summary>
    public static string FA() => CachedStrings[114];

    public static string FB() => CachedStrings[115];

    public static string FC() => CachedStrings[116];

    public static string FD() => CachedStrings[117];

    public static string FE() => CachedStrings[118];

    public static string FF() => CachedStrings[119];

    public static string FG() => CachedStrings[120];

    public static string FH() => CachedStrings[121];

    public static string FI() => CachedStrings[122];

    public static string Fa() => CachedStrings[123];

    public static string Fb() => CachedStrings[124];

    public static string Fc() => CachedStrings[125];

    public static string Fd() => CachedStrings[126];

    public static string Fe() => CachedStrings[127];

    public static string Ff() => CachedStrings[128];

    public static string Fg() => CachedStrings[129];

    public static string Fh() => CachedStrings[130];

    public static string Fi() => CachedStrings[131];

    public static string FileVanBan() => CachedStrings[132];

    public static string FileVanBanHocGiong() => CachedStrings[133];

    public static string Fl() => CachedStrings[134];

    public static string FrameKey() => CachedStrings[135];

    public static string FrameNumberFormat() => CachedStrings[136];

    public static string FramesKey() => CachedStrings[137];

    public static string FreeDiskLabel() => CachedStrings[138];

    public static string FullQualityValue() => CachedStrings[139];

    public static string Fz() => CachedStrings[140];

    public static string GE() => CachedStrings[141];

    public static string GF() => CachedStrings[142];

    public static string GG() => CachedStrings[143];

    public static string GT() => CachedStrings[144];

    public static string Ge() => CachedStrings[145];

    public static string Gf() => CachedStrings[146];

    public static string GiongDaHocNgay() => CachedStrings[147];

    public static string GuideFileName() => CachedStrings[148];

    public static string GuideFolder() => CachedStrings[149];

    public static string GuideTitle() => CachedStrings[150];

    public static string GuideUrl() => CachedStrings[151];

    public static string HC() => CachedStrings[152];

    public static string HY() => CachedStrings[153];

    public static string HZ() => CachedStrings[154];

    public static string HalfQualityValue() => CachedStrings[155];

    public static string HayVietVanBan() => CachedStrings[156];

    public static string HeightKey() => CachedStrings[157];

    public static string HetGio() => CachedStrings[158];

    public static string HocGiong() => CachedStrings[159];

    public static string HocGiongViec() => CachedStrings[160];

    public static string Hs() => CachedStrings[161];

    public static string Hy() => CachedStrings[162];

    public static string Hz() => CachedStrings[163];

    public static string IT() => CachedStrings[164];

    public static string IW() => CachedStrings[165];

    public static string IX() => CachedStrings[166];

    public static string IY() => CachedStrings[167];

    public static string IZ() => CachedStrings[168];

    public static string Ie() => CachedStrings[169];

    public static string ItemsKey() => CachedStrings[170];

    public static string Iv() => CachedStrings[171];

    public static string Iw() => CachedStrings[172];

    public static string Ix() => CachedStrings[173];

    public static string Iy() => CachedStrings[174];

    public static string Iz() => CachedStrings[175];

    public static string JA() => CachedStrings[176];

    public static string JE() => CachedStrings[177];

    public static string JF() => CachedStrings[178];

    public static string JG() => CachedStrings[179];

    public static string JH() => CachedStrings[180];

    public static string JI() => CachedStrings[181];

    public static string JJ() => CachedStrings[182];

    public static string JK() => CachedStrings[183];

    public static string JL() => CachedStrings[184];

    public static string JM() => CachedStrings[185];

    public static string JN() => CachedStrings[186];

    public static string JO() => CachedStrings[187];

    public static string JP() => CachedStrings[188];

    public static string Jd() => CachedStrings[189];

    public static string Je() => CachedStrings[190];

    public static string Jf() => CachedStrings[191];

    public static string Jg() => CachedStrings[192];

    public static string Jh() => CachedStrings[193];

    public static string Ji() => CachedStrings[194];

    public static string Jj() => CachedStrings[195];

    public static string Jk() => CachedStrings[196];

    public static string Jl() => CachedStrings[197];

    public static string Jm() => CachedStrings[198];

    public static string Jn() => CachedStrings[199];

    public static string Jo() => CachedStrings[200];

    public static string JoinStep() => CachedStrings[201];

    public static string Js() => CachedStrings[202];

    public static string KE() => CachedStrings[203];

    public static string KF() => CachedStrings[204];

    public static string KG() => CachedStrings[205];

    public static string KH() => CachedStrings[206];

    public static string KI() => CachedStrings[207];

    public static string KJ() => CachedStrings[208];

    public static string KK() => CachedStrings[209];

    public static string KO() => CachedStrings[210];

    public static string Ke() => CachedStrings[211];

    public static string Kf() => CachedStrings[212];

    public static string Kg() => CachedStrings[213];

    public static string Kh() => CachedStrings[214];

    public static string KhongDocDuocKetQuaCuaBuoc() => CachedStrings[215];

    public static string KhongLuuDuoc() => CachedStrings[216];

    public static string Ki() => CachedStrings[217];

    public static string Kj() => CachedStrings[218];

    public static string LS() => CachedStrings[219];

    public static string LT() => CachedStrings[220];

    public static string LU() => CachedStrings[221];

    public static string LV() => CachedStrings[222];

    public static string LW() => CachedStrings[223];

    public static string LX() => CachedStrings[224];

    public static string LY() => CachedStrings[225];

    public static string LeftKey() => CachedStrings[226];

    public static string LicenseDependentProperty() => CachedStrings[227];

    public static string LicenseShortBiThuHoi() => CachedStrings[228];

    public static string LicenseShortBlocked() => CachedStrings[229];

    public static string LicenseShortGoiHet() => CachedStrings[230];

    public static string LicenseShortGoiHetFree() => CachedStrings[231];

    public static string LicenseShortHetHan() => CachedStrings[232];

    public static string LicenseShortUnverified() => CachedStrings[233];

    public static string LicenseShortWorking() => CachedStrings[234];

    public static string LimitFormat() => CachedStrings[235];

    public static string LoadedMessage() => CachedStrings[236];

    public static string LogsDirLabel() => CachedStrings[237];

    public static string LongTimeFormat() => CachedStrings[238];

    public static string Ls() => CachedStrings[239];

    public static string Lt() => CachedStrings[240];

    public static string Lu() => CachedStrings[241];

    public static string Lv() => CachedStrings[242];

    public static string Lw() => CachedStrings[243];

    public static string MA() => CachedStrings[244];

    public static string MB() => CachedStrings[245];

    public static string MC() => CachedStrings[246];

    public static string MD() => CachedStrings[247];

    public static string ME() => CachedStrings[248];

    public static string MF() => CachedStrings[249];

    public static string MG() => CachedStrings[250];

    public static string ML() => CachedStrings[251];

    public static string MM() => CachedStrings[252];

    public static string Ma() => CachedStrings[253];

    public static string MachineDirLabel() => CachedStrings[254];

    public static string MachinesSuffix() => CachedStrings[255];

    public static string MarkedFrameKey() => CachedStrings[256];

    public static string MarkedMessage() => CachedStrings[257];

    public static string MauPrefix() => CachedStrings[258];

    public static string Mb() => CachedStrings[259];

    public static string Mc() => CachedStrings[260];

    public static string Md() => CachedStrings[261];

    public static string Me() => CachedStrings[262];

    public static string MessageKey() => CachedStrings[263];

    public static string Mf() => CachedStrings[264];

    public static string Mg() => CachedStrings[265];

    public static string MinuteSeparator() => CachedStrings[266];

    public static string MinutesFormat() => CachedStrings[267];

    public static string Ml() => CachedStrings[268];

    public static string MuteCommand() => CachedStrings[269];

    public static string NA() => CachedStrings[270];

    public static string NB() => CachedStrings[271];

    public static string NC() => CachedStrings[272];

    public static string ND() => CachedStrings[273];

    public static string NE() => CachedStrings[274];

    public static string NF() => CachedStrings[275];

    public static string NG() => CachedStrings[276];

    public static string NV() => CachedStrings[277];

    public static string NW() => CachedStrings[278];

    public static string NX() => CachedStrings[279];

    public static string NY() => CachedStrings[280];

    public static string NZ() => CachedStrings[281];

    public static string Na() => CachedStrings[282];

    public static string NativeKey() => CachedStrings[283];

    public static string Nb() => CachedStrings[284];

    public static string Nc() => CachedStrings[285];

    public static string Nd() => CachedStrings[286];

    public static string Ne() => CachedStrings[287];

    public static string NenCoNoiTuMotDoiLai() => CachedStrings[288];

    public static string NewEpisodePrefix() => CachedStrings[289];

    public static string NewEpisodeStampFormat() => CachedStrings[290];

    public static string NewLine() => CachedStrings[291];

    public static string NextPlanDateFormat() => CachedStrings[292];

    public static string NextPlanFrom() => CachedStrings[293];

    public static string NextPlanPrefix() => CachedStrings[294];

    public static string Nf() => CachedStrings[295];

    public static string Nghe() => CachedStrings[296];

    public static string NgheLai() => CachedStrings[297];

    public static string NoChannel() => CachedStrings[298];

    public static string NoEpisodeCustomer() => CachedStrings[299];

    public static string NoEpisodeDev() => CachedStrings[300];

    public static string NoPlan() => CachedStrings[301];

    public static string NothingPasted() => CachedStrings[302];

    public static string Nv() => CachedStrings[303];

    public static string Nw() => CachedStrings[304];

    public static string Nx() => CachedStrings[305];

    public static string Ny() => CachedStrings[306];

    public static string Nz() => CachedStrings[307];

    public static string OC() => CachedStrings[308];

    public static string OD() => CachedStrings[309];

    public static string OE() => CachedStrings[310];

    public static string OF() => CachedStrings[311];

    public static string OG() => CachedStrings[312];

    public static string OH() => CachedStrings[313];

    public static string OI() => CachedStrings[314];

    public static string OJ() => CachedStrings[315];

    /// <summary>
    /// OK reads slot 316 and Ok reads slot 331, which are separate entries.
    /// </summary>
    public static string OK() => CachedStrings[316];

    public static string OL() => CachedStrings[317];

    public static string OM() => CachedStrings[318];

    public static string ON() => CachedStrings[319];

    public static string OO() => CachedStrings[320];

    public static string OP() => CachedStrings[321];

    public static string OQ() => CachedStrings[322];

    public static string Oc() => CachedStrings[323];

    public static string Od() => CachedStrings[324];

    public static string Oe() => CachedStrings[325];

    public static string Of() => CachedStrings[326];

    public static string Og() => CachedStrings[327];

    public static string Oh() => CachedStrings[328];

    public static string Oi() => CachedStrings[329];

    public static string Oj() => CachedStrings[330];

    public static string Ok() => CachedStrings[331];

    public static string Ol() => CachedStrings[332];

    public static string Om() => CachedStrings[333];

    public static string On() => CachedStrings[334];

    public static string OneDecimalFormat() => CachedStrings[335];

    public static string Oo() => CachedStrings[336];

    public static string Op() => CachedStrings[337];

    public static string Oq() => CachedStrings[338];

    public static string OutlineDir() => CachedStrings[339];

    public static string OutlineFile() => CachedStrings[340];

    public static string PY() => CachedStrings[341];

    public static string PZ() => CachedStrings[342];

    public static string PanelMessage() => CachedStrings[343];

    public static string PauseWord() => CachedStrings[344];

    public static string PendingMark() => CachedStrings[345];

    public static string PickScriptTitle() => CachedStrings[346];

    public static string PinMessage() => CachedStrings[347];

    public static string PlanChannelsPrefix() => CachedStrings[348];

    public static string PlanChannelsSuffix() => CachedStrings[349];

    public static string PlayWord() => CachedStrings[350];

    public static string PlayerErrorPrefix() => CachedStrings[351];

    public static string PlayingMessage() => CachedStrings[352];

    public static string ProductLabel() => CachedStrings[353];

    public static string Py() => CachedStrings[354];

    public static string QualityCommand() => CachedStrings[355];

    public static string RamFormat() => CachedStrings[356];

    public static string RamLabel() => CachedStrings[357];

    public static string ReadyKey() => CachedStrings[358];

    public static string RectMessage() => CachedStrings[359];

    public static string RegionHeightKey() => CachedStrings[360];

    public static string RegionMessage() => CachedStrings[361];

    public static string RegionWidthKey() => CachedStrings[362];

    public static string RenderFailed() => CachedStrings[363];

    public static string RenderStarted() => CachedStrings[364];

    public static string RenewDateFormat() => CachedStrings[365];

    public static string RenewPrefix() => CachedStrings[366];

    public static string RenewSuffix() => CachedStrings[367];

    public static string ResetDateFormat() => CachedStrings[368];

    public static string ResetPrefix() => CachedStrings[369];

    public static string ResultMessage() => CachedStrings[370];

    public static string RuntimeDirLabel() => CachedStrings[371];

    public static string SampleLineExclusion() => CachedStrings[372];

    public static string SampleLinePrefix() => CachedStrings[373];

    public static string SanSang() => CachedStrings[374];

    public static string ScriptEnd() => CachedStrings[375];

    public static string ScriptFilter() => CachedStrings[376];

    public static string ScriptMarker() => CachedStrings[377];

    public static string ScriptReadFailed() => CachedStrings[378];

    public static string ScriptStart() => CachedStrings[379];

    public static string SecondSeparator() => CachedStrings[380];

    public static string SecondsFormat() => CachedStrings[381];

    public static string ShortTimeFormat() => CachedStrings[382];

    public static string StagePrefix() => CachedStrings[383];

    public static string StageTitle() => CachedStrings[384];

    public static string StartKey() => CachedStrings[385];

    public static string StrippedText() => CachedStrings[386];

    public static string SummarySeparator() => CachedStrings[387];

    public static string SystemLabel() => CachedStrings[388];

    public static string ThuGiong() => CachedStrings[389];

    public static string TicketsSeparator() => CachedStrings[390];

    public static string TimeKey() => CachedStrings[391];

    public static string TimeSeparator() => CachedStrings[392];

    public static string TopKey() => CachedStrings[393];

    public static string TrialSecondsPrefix() => CachedStrings[394];

    public static string TrialSecondsSuffix() => CachedStrings[395];

    public static string TrongThuMuc() => CachedStrings[396];

    public static string UsdFormat() => CachedStrings[397];

    public static string UsdPrefix() => CachedStrings[398];

    public static string UsdSuffix() => CachedStrings[399];

    public static string UserDirLabel() => CachedStrings[400];

    public static string UserDirProperty() => CachedStrings[401];

    public static string UserDirSaved() => CachedStrings[402];

    public static string VaChuan() => CachedStrings[403];

    public static string VaRiengCuaBan() => CachedStrings[404];

    public static string VaiMacDinh() => CachedStrings[405];

    public static string ValueKey() => CachedStrings[406];

    public static string VndFormat() => CachedStrings[407];

    public static string VndSuffix() => CachedStrings[408];

    public static string VoiceAgainProperty() => CachedStrings[409];

    public static string VoiceCacheDir() => CachedStrings[410];

    public static string VoiceCacheExt() => CachedStrings[411];

    public static string VoiceCacheSubdir() => CachedStrings[412];

    public static string VoiceFirstProperty() => CachedStrings[413];

    public static string VoiceFlagProperty() => CachedStrings[414];

    public static string VoiceListProperty() => CachedStrings[415];

    public static string VoiceUseProperty() => CachedStrings[416];

    public static string WarnKey() => CachedStrings[417];

    public static string WidthKey() => CachedStrings[418];

    public static string WorkingLabel() => CachedStrings[419];

    public static string XKey() => CachedStrings[420];

    public static string Xong() => CachedStrings[421];

    public static string YKey() => CachedStrings[422];

    public static string aL() => CachedStrings[423];

    public static string ah() => CachedStrings[424];

    public static string cZ() => CachedStrings[425];

    public static string cz() => CachedStrings[426];

    public static string dn() => CachedStrings[427];

    public static string eA() => CachedStrings[428];

    public static string eB() => CachedStrings[429];

    public static string eC() => CachedStrings[430];

    public static string eD() => CachedStrings[431];

    public static string eE() => CachedStrings[432];

    public static string eF() => CachedStrings[433];

    public static string eG() => CachedStrings[434];

    public static string eH() => CachedStrings[435];

    public static string eI() => CachedStrings[436];

    public static string eJ() => CachedStrings[437];

    public static string eK() => CachedStrings[438];

    public static string eM() => CachedStrings[439];

    public static string eN() => CachedStrings[440];

    public static string eO() => CachedStrings[441];

    public static string eP() => CachedStrings[442];

    public static string eQ() => CachedStrings[443];

    public static string eR() => CachedStrings[444];

    public static string eS() => CachedStrings[445];

    public static string eT() => CachedStrings[446];

    public static string eU() => CachedStrings[447];

    public static string eV() => CachedStrings[448];

    public static string eW() => CachedStrings[449];

    public static string eX() => CachedStrings[450];

    public static string eY() => CachedStrings[451];

    public static string eZ() => CachedStrings[452];

    public static string ea() => CachedStrings[453];

    public static string eb() => CachedStrings[454];

    public static string ec() => CachedStrings[455];

    public static string ed() => CachedStrings[456];

    public static string ee() => CachedStrings[457];

    public static string ef() => CachedStrings[458];

    public static string eg() => CachedStrings[459];

    public static string eh() => CachedStrings[460];

    public static string ei() => CachedStrings[461];

    public static string ej() => CachedStrings[462];

    public static string ek() => CachedStrings[463];

    public static string el() => CachedStrings[464];

    public static string em() => CachedStrings[465];

    public static string en() => CachedStrings[466];

    public static string eo() => CachedStrings[467];

    public static string ep() => CachedStrings[468];

    public static string eq() => CachedStrings[469];

    public static string er() => CachedStrings[470];

    public static string es() => CachedStrings[471];

    public static string et() => CachedStrings[472];

    public static string eu() => CachedStrings[473];

    public static string ev() => CachedStrings[474];

    public static string ew() => CachedStrings[475];

    public static string ex() => CachedStrings[476];

    public static string ey() => CachedStrings[477];

    public static string ez() => CachedStrings[478];

    public static string fC() => CachedStrings[479];

    public static string fZ() => CachedStrings[480];

    public static string fb() => CachedStrings[481];

    public static string fc() => CachedStrings[482];

    public static string fn() => CachedStrings[483];

    public static string fx() => CachedStrings[484];

    public static string fz() => CachedStrings[485];

    public static string gP() => CachedStrings[486];

    public static string gc() => CachedStrings[487];

    public static string gs() => CachedStrings[488];

    public static string hA() => CachedStrings[489];

    public static string hB() => CachedStrings[490];

    public static string hC() => CachedStrings[491];

    public static string hD() => CachedStrings[492];

    public static string hE() => CachedStrings[493];

    public static string hF() => CachedStrings[494];

    public static string hG() => CachedStrings[495];

    public static string hK() => CachedStrings[496];

    public static string ha() => CachedStrings[497];

    public static string hb() => CachedStrings[498];

    public static string hc() => CachedStrings[499];

    public static string hd() => CachedStrings[500];

    public static string he() => CachedStrings[501];

    public static string hf() => CachedStrings[502];

    public static string iA() => CachedStrings[503];

    public static string iB() => CachedStrings[504];

    public static string iC() => CachedStrings[505];

    public static string iD() => CachedStrings[506];

    public static string iE() => CachedStrings[507];

    public static string iF() => CachedStrings[508];

    public static string iG() => CachedStrings[509];

    public static string iH() => CachedStrings[510];

    public static string iI() => CachedStrings[511];

    public static string iJ() => CachedStrings[512];

    public static string iK() => CachedStrings[513];

    public static string iL() => CachedStrings[514];

    public static string iM() => CachedStrings[515];

    public static string iN() => CachedStrings[516];

    public static string iO() => CachedStrings[517];

    public static string iP() => CachedStrings[518];

    public static string iQ() => CachedStrings[519];

    public static string iR() => CachedStrings[520];

    public static string iS() => CachedStrings[521];

    public static string iT() => CachedStrings[522];

    public static string iU() => CachedStrings[523];

    public static string iV() => CachedStrings[524];

    /// <summary>
    /// iW reads slot 525, unrelated to IW at slot 165.
    /// </summary>
    public static string iW() => CachedStrings[525];

    public static string iX() => CachedStrings[526];

    public static string iY() => CachedStrings[527];

    public static string iZ() => CachedStrings[528];

    public static string ia() => CachedStrings[529];

    public static string ib() => CachedStrings[530];

    public static string ic() => CachedStrings[531];

    public static string id() => CachedStrings[532];

    public static string ie() => CachedStrings[533];

    /// <summary>
    /// The @ prefix lets the keyword if serve as a method name. Callers write AppText.@if() and get
    /// slot 534.
    /// </summary>
    public static string @if() => CachedStrings[534];

    public static string ig() => CachedStrings[535];

    public static string ih() => CachedStrings[536];

    public static string ii() => CachedStrings[537];

    public static string ij() => CachedStrings[538];

    public static string ik() => CachedStrings[539];

    public static string il() => CachedStrings[540];

    public static string im() => CachedStrings[541];

    /// <summary>
    /// The keyword in becomes a method name through @; this reads slot 542.
    /// </summary>
    public static string @in() => CachedStrings[542];

    public static string io() => CachedStrings[543];

    public static string ip() => CachedStrings[544];

    public static string iq() => CachedStrings[545];

    public static string ir() => CachedStrings[546];

    /// <summary>
    /// The keyword is becomes a method name through @; this reads slot 547.
    /// </summary>
    public static string @is() => CachedStrings[547];

    public static string it() => CachedStrings[548];

    public static string iu() => CachedStrings[549];

    public static string iv() => CachedStrings[550];

    public static string iw() => CachedStrings[551];

    public static string ix() => CachedStrings[552];

    public static string iy() => CachedStrings[553];

    public static string iz() => CachedStrings[554];

    public static string jH() => CachedStrings[555];

    public static string jI() => CachedStrings[556];

    public static string jh() => CachedStrings[557];

    public static string jn() => CachedStrings[558];

    public static string kE() => CachedStrings[559];

    public static string kF() => CachedStrings[560];

    public static string kG() => CachedStrings[561];

    public static string kH() => CachedStrings[562];

    public static string kI() => CachedStrings[563];

    public static string kJ() => CachedStrings[564];

    public static string kK() => CachedStrings[565];

    public static string kL() => CachedStrings[566];

    public static string kM() => CachedStrings[567];

    public static string kd() => CachedStrings[568];

    public static string ke() => CachedStrings[569];

    public static string kf() => CachedStrings[570];

    public static string kg() => CachedStrings[571];

    public static string kh() => CachedStrings[572];

    public static string ki() => CachedStrings[573];

    public static string kj() => CachedStrings[574];

    public static string kk() => CachedStrings[575];

    public static string kl() => CachedStrings[576];

    public static string lR() => CachedStrings[577];

    public static string lV() => CachedStrings[578];

    public static string lW() => CachedStrings[579];

    public static string lX() => CachedStrings[580];

    public static string lY() => CachedStrings[581];

    public static string lZ() => CachedStrings[582];

    public static string lv() => CachedStrings[583];

    public static string lw() => CachedStrings[584];

    public static string lx() => CachedStrings[585];

    public static string ly() => CachedStrings[586];

    public static string lz() => CachedStrings[587];

    public static string mT() => CachedStrings[588];

    public static string mU() => CachedStrings[589];

    public static string mV() => CachedStrings[590];

    public static string mW() => CachedStrings[591];

    public static string mX() => CachedStrings[592];

    public static string mY() => CachedStrings[593];

    public static string mZ() => CachedStrings[594];

    public static string ms() => CachedStrings[595];

    public static string mt() => CachedStrings[596];

    public static string mu() => CachedStrings[597];

    public static string mv() => CachedStrings[598];

    public static string mw() => CachedStrings[599];

    public static string mx() => CachedStrings[600];

    public static string my() => CachedStrings[601];

    public static string mz() => CachedStrings[602];

    public static string nA() => CachedStrings[603];

    public static string nB() => CachedStrings[604];

    public static string nC() => CachedStrings[605];

    public static string nQ() => CachedStrings[606];

    public static string nR() => CachedStrings[607];

    public static string nS() => CachedStrings[608];

    public static string nT() => CachedStrings[609];

    public static string nU() => CachedStrings[610];

    public static string nV() => CachedStrings[611];

    public static string nW() => CachedStrings[612];

    public static string nX() => CachedStrings[613];

    public static string nY() => CachedStrings[614];

    public static string na() => CachedStrings[615];

    public static string nb() => CachedStrings[616];

    public static string nc() => CachedStrings[617];

    public static string nq() => CachedStrings[618];

    public static string nr() => CachedStrings[619];

    public static string ns() => CachedStrings[620];

    public static string nt() => CachedStrings[621];

    public static string nu() => CachedStrings[622];

    public static string nv() => CachedStrings[623];

    public static string nw() => CachedStrings[624];

    public static string nx() => CachedStrings[625];

    /// <summary>
    /// Slot 626 is the highest read, so the table needs at least 627 entries. A new accessor needs
    /// an index that no other accessor uses, such as 627; reusing an index makes two names return
    /// the same entry.
    /// </summary>
    public static string ny() => CachedStrings[626];
}
