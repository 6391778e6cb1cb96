namespace Resources;

// Accessors the code calls that the generated part of the table lacks. Each returns its own slot
// of CachedStrings; the named ones take the slots after the numbered ones.
internal partial class StringTable
{
  public static string CachedText375()
  {
    return CachedStrings[375];
  }

  public static string CachedText377()
  {
    return CachedStrings[377];
  }

  public static string CachedText397()
  {
    return CachedStrings[397];
  }

  public static string CachedText399()
  {
    return CachedStrings[399];
  }

  public static string CachedText401()
  {
    return CachedStrings[401];
  }

  public static string CachedText413()
  {
    return CachedStrings[413];
  }

  public static string CachedText432()
  {
    return CachedStrings[432];
  }

  public static string CachedText438()
  {
    return CachedStrings[438];
  }

  public static string CachedText452()
  {
    return CachedStrings[452];
  }

  public static string CachedText453()
  {
    return CachedStrings[453];
  }

  public static string CachedText454()
  {
    return CachedStrings[454];
  }

  public static string CachedText455()
  {
    return CachedStrings[455];
  }

  public static string CachedText456()
  {
    return CachedStrings[456];
  }

  public static string CachedText481()
  {
    return CachedStrings[481];
  }

  public static string CachedText483()
  {
    return CachedStrings[483];
  }

  public static string CachedText486()
  {
    return CachedStrings[486];
  }

  public static string CachedText487()
  {
    return CachedStrings[487];
  }

  public static string CachedText488()
  {
    return CachedStrings[488];
  }

  public static string CachedText489()
  {
    return CachedStrings[489];
  }

  public static string CachedText490()
  {
    return CachedStrings[490];
  }

  public static string CachedText491()
  {
    return CachedStrings[491];
  }

  public static string CachedText492()
  {
    return CachedStrings[492];
  }

  public static string CachedText493()
  {
    return CachedStrings[493];
  }

  public static string CachedText494()
  {
    return CachedStrings[494];
  }

  public static string CachedText495()
  {
    return CachedStrings[495];
  }

  public static string CachedText520()
  {
    return CachedStrings[520];
  }

  public static string CachedText521()
  {
    return CachedStrings[521];
  }

  public static string CachedText522()
  {
    return CachedStrings[522];
  }

  public static string CachedText523()
  {
    return CachedStrings[523];
  }

  public static string CachedText524()
  {
    return CachedStrings[524];
  }

  public static string CachedText525()
  {
    return CachedStrings[525];
  }

  public static string CachedText526()
  {
    return CachedStrings[526];
  }

  public static string CachedText527()
  {
    return CachedStrings[527];
  }

  public static string CachedText528()
  {
    return CachedStrings[528];
  }

  public static string CachedText529()
  {
    return CachedStrings[529];
  }

  public static string CachedText530()
  {
    return CachedStrings[530];
  }

  public static string CachedText654()
  {
    return CachedStrings[654];
  }

  public static string CachedText699()
  {
    return CachedStrings[699];
  }

  public static string CachedText700()
  {
    return CachedStrings[700];
  }

  public static string CachedText702()
  {
    return CachedStrings[702];
  }

  public static string CachedText750()
  {
    return CachedStrings[750];
  }

  public static string CachedText751()
  {
    return CachedStrings[751];
  }

  public static string CachedText752()
  {
    return CachedStrings[752];
  }

  public static string CachedText753()
  {
    return CachedStrings[753];
  }

  public static string CachedText754()
  {
    return CachedStrings[754];
  }

  public static string CachedText755()
  {
    return CachedStrings[755];
  }

  public static string CachedText757()
  {
    return CachedStrings[757];
  }

  public static string CachedText761()
  {
    return CachedStrings[761];
  }

  public static string CachedText762()
  {
    return CachedStrings[762];
  }

  public static string CachedText763()
  {
    return CachedStrings[763];
  }

  public static string CachedText764()
  {
    return CachedStrings[764];
  }

  public static string CachedText765()
  {
    return CachedStrings[765];
  }

  public static string CachedText766()
  {
    return CachedStrings[766];
  }

  public static string CachedText768()
  {
    return CachedStrings[768];
  }

  public static string CachedText773()
  {
    return CachedStrings[773];
  }

  public static string CachedText775()
  {
    return CachedStrings[775];
  }

  public static string CachedText776()
  {
    return CachedStrings[776];
  }

  public static string CachedText778()
  {
    return CachedStrings[778];
  }

  public static string CachedText779()
  {
    return CachedStrings[779];
  }

  public static string CachedText781()
  {
    return CachedStrings[781];
  }

  public static string CachedText782()
  {
    return CachedStrings[782];
  }

  public static string CachedText783()
  {
    return CachedStrings[783];
  }

  public static string CachedText784()
  {
    return CachedStrings[784];
  }

  public static string CachedText786()
  {
    return CachedStrings[786];
  }

  public static string CachedText787()
  {
    return CachedStrings[787];
  }

  public static string CachedText788()
  {
    return CachedStrings[788];
  }

  public static string CachedText789()
  {
    return CachedStrings[789];
  }

  public static string CachedText791()
  {
    return CachedStrings[791];
  }

  public static string CachedText792()
  {
    return CachedStrings[792];
  }

  public static string CachedText794()
  {
    return CachedStrings[794];
  }

  public static string CachedText795()
  {
    return CachedStrings[795];
  }

  public static string CachedText796()
  {
    return CachedStrings[796];
  }

  public static string CachedText797()
  {
    return CachedStrings[797];
  }

  public static string CachedText798()
  {
    return CachedStrings[798];
  }

  public static string CachedText799()
  {
    return CachedStrings[799];
  }

  public static string CachedText800()
  {
    return CachedStrings[800];
  }

  public static string CachedText801()
  {
    return CachedStrings[801];
  }

  public static string CachedText802()
  {
    return CachedStrings[802];
  }

  public static string CachedText803()
  {
    return CachedStrings[803];
  }

  public static string CachedText804()
  {
    return CachedStrings[804];
  }

  public static string CachedText805()
  {
    return CachedStrings[805];
  }

  public static string CachedText806()
  {
    return CachedStrings[806];
  }

  public static string CachedText807()
  {
    return CachedStrings[807];
  }

  public static string CachedText808()
  {
    return CachedStrings[808];
  }

  public static string CachedText809()
  {
    return CachedStrings[809];
  }

  public static string CachedText810()
  {
    return CachedStrings[810];
  }

  public static string CachedText811()
  {
    return CachedStrings[811];
  }

  public static string CachedText812()
  {
    return CachedStrings[812];
  }

  public static string CachedText813()
  {
    return CachedStrings[813];
  }

  public static string CachedText814()
  {
    return CachedStrings[814];
  }

  public static string CachedText815()
  {
    return CachedStrings[815];
  }

  public static string CachedText816()
  {
    return CachedStrings[816];
  }

  public static string CachedText817()
  {
    return CachedStrings[817];
  }

  public static string CachedText818()
  {
    return CachedStrings[818];
  }

  public static string CachedText819()
  {
    return CachedStrings[819];
  }

  public static string CachedText820()
  {
    return CachedStrings[820];
  }

  public static string CachedText821()
  {
    return CachedStrings[821];
  }

  public static string CachedText822()
  {
    return CachedStrings[822];
  }

  public static string CachedText823()
  {
    return CachedStrings[823];
  }

  public static string CachedText824()
  {
    return CachedStrings[824];
  }

  public static string CachedText825()
  {
    return CachedStrings[825];
  }

  public static string CachedText826()
  {
    return CachedStrings[826];
  }

  public static string CachedText827()
  {
    return CachedStrings[827];
  }

  public static string CachedText828()
  {
    return CachedStrings[828];
  }

  public static string CachedText829()
  {
    return CachedStrings[829];
  }

  public static string CachedText830()
  {
    return CachedStrings[830];
  }

  public static string CachedText831()
  {
    return CachedStrings[831];
  }

  public static string CachedText832()
  {
    return CachedStrings[832];
  }

  public static string CachedText833()
  {
    return CachedStrings[833];
  }

  public static string CachedText834()
  {
    return CachedStrings[834];
  }

  public static string CachedText835()
  {
    return CachedStrings[835];
  }

  public static string CachedText836()
  {
    return CachedStrings[836];
  }

  public static string CachedText837()
  {
    return CachedStrings[837];
  }

  public static string CachedText838()
  {
    return CachedStrings[838];
  }

  public static string CachedText839()
  {
    return CachedStrings[839];
  }

  public static string CachedText840()
  {
    return CachedStrings[840];
  }

  public static string CachedText841()
  {
    return CachedStrings[841];
  }

  public static string CachedText850()
  {
    return CachedStrings[850];
  }

  public static string CachedText853()
  {
    return CachedStrings[853];
  }

  public static string CachedText866()
  {
    return CachedStrings[866];
  }

  public static string CachedText867()
  {
    return CachedStrings[867];
  }

  public static string CachedText870()
  {
    return CachedStrings[870];
  }

  public static string CachedText875()
  {
    return CachedStrings[875];
  }

  public static string CachedText877()
  {
    return CachedStrings[877];
  }

  public static string CachedText878()
  {
    return CachedStrings[878];
  }

  public static string CachedText887()
  {
    return CachedStrings[887];
  }

  public static string CachedText890()
  {
    return CachedStrings[890];
  }

  public static string CachedText912()
  {
    return CachedStrings[912];
  }

  public static string CachedText917()
  {
    return CachedStrings[917];
  }

  public static string CachedText918()
  {
    return CachedStrings[918];
  }

  public static string CachedText919()
  {
    return CachedStrings[919];
  }

  public static string CachedText920()
  {
    return CachedStrings[920];
  }

  public static string CachedText921()
  {
    return CachedStrings[921];
  }

  public static string CachedText922()
  {
    return CachedStrings[922];
  }

  public static string CachedText923()
  {
    return CachedStrings[923];
  }

  public static string CachedText925()
  {
    return CachedStrings[925];
  }

  public static string CachedText927()
  {
    return CachedStrings[927];
  }

  public static string CachedText935()
  {
    return CachedStrings[935];
  }

  public static string CachedText936()
  {
    return CachedStrings[936];
  }

  public static string CachedText937()
  {
    return CachedStrings[937];
  }

  public static string CachedText938()
  {
    return CachedStrings[938];
  }

  public static string CachedText939()
  {
    return CachedStrings[939];
  }

  public static string CachedText940()
  {
    return CachedStrings[940];
  }

  public static string CachedText941()
  {
    return CachedStrings[941];
  }

  public static string CachedText942()
  {
    return CachedStrings[942];
  }

  public static string CachedText943()
  {
    return CachedStrings[943];
  }

  public static string CachedText944()
  {
    return CachedStrings[944];
  }

  public static string CachedText945()
  {
    return CachedStrings[945];
  }

  public static string CachedText946()
  {
    return CachedStrings[946];
  }

  public static string CachedText947()
  {
    return CachedStrings[947];
  }

  public static string CachedText948()
  {
    return CachedStrings[948];
  }

  public static string CachedText949()
  {
    return CachedStrings[949];
  }

  public static string CachedText950()
  {
    return CachedStrings[950];
  }

  public static string CachedText951()
  {
    return CachedStrings[951];
  }

  public static string CachedText952()
  {
    return CachedStrings[952];
  }

  public static string CachedText953()
  {
    return CachedStrings[953];
  }

  public static string CachedText954()
  {
    return CachedStrings[954];
  }

  public static string CachedText955()
  {
    return CachedStrings[955];
  }

  public static string CachedText956()
  {
    return CachedStrings[956];
  }

  public static string CachedText957()
  {
    return CachedStrings[957];
  }

  public static string CachedText958()
  {
    return CachedStrings[958];
  }

  public static string CachedText959()
  {
    return CachedStrings[959];
  }

  public static string CachedText960()
  {
    return CachedStrings[960];
  }

  public static string CachedText961()
  {
    return CachedStrings[961];
  }

  public static string CachedText962()
  {
    return CachedStrings[962];
  }

  public static string CachedText963()
  {
    return CachedStrings[963];
  }

  public static string CachedText964()
  {
    return CachedStrings[964];
  }

  public static string CachedText965()
  {
    return CachedStrings[965];
  }

  public static string CachedText966()
  {
    return CachedStrings[966];
  }

  public static string CachedText967()
  {
    return CachedStrings[967];
  }

  public static string CachedText968()
  {
    return CachedStrings[968];
  }

  public static string CachedText969()
  {
    return CachedStrings[969];
  }

  public static string CachedText970()
  {
    return CachedStrings[970];
  }

  public static string CachedText971()
  {
    return CachedStrings[971];
  }

  public static string CachedText972()
  {
    return CachedStrings[972];
  }

  public static string CachedText973()
  {
    return CachedStrings[973];
  }

  public static string CachedText974()
  {
    return CachedStrings[974];
  }

  public static string CachedText975()
  {
    return CachedStrings[975];
  }

  public static string CachedText976()
  {
    return CachedStrings[976];
  }

  public static string CachedText977()
  {
    return CachedStrings[977];
  }

  public static string CachedText978()
  {
    return CachedStrings[978];
  }

  public static string CachedText979()
  {
    return CachedStrings[979];
  }

  public static string CachedText980()
  {
    return CachedStrings[980];
  }

  public static string CachedText981()
  {
    return CachedStrings[981];
  }

  public static string CachedText982()
  {
    return CachedStrings[982];
  }

  public static string CachedText983()
  {
    return CachedStrings[983];
  }

  public static string CachedText984()
  {
    return CachedStrings[984];
  }

  public static string CachedText985()
  {
    return CachedStrings[985];
  }

  public static string CachedText986()
  {
    return CachedStrings[986];
  }

  public static string CachedText987()
  {
    return CachedStrings[987];
  }

  public static string CachedText988()
  {
    return CachedStrings[988];
  }

  public static string CachedText989()
  {
    return CachedStrings[989];
  }

  public static string CachedText990()
  {
    return CachedStrings[990];
  }

  public static string CachedText991()
  {
    return CachedStrings[991];
  }

  public static string CachedText992()
  {
    return CachedStrings[992];
  }

  public static string CachedText993()
  {
    return CachedStrings[993];
  }

  public static string CachedText994()
  {
    return CachedStrings[994];
  }

  public static string CachedText995()
  {
    return CachedStrings[995];
  }

  public static string CachedText996()
  {
    return CachedStrings[996];
  }

  public static string CachedText997()
  {
    return CachedStrings[997];
  }

  public static string CachedText998()
  {
    return CachedStrings[998];
  }

  public static string CachedText999()
  {
    return CachedStrings[999];
  }

  public static string CachedText1000()
  {
    return CachedStrings[1000];
  }

  public static string CachedText1001()
  {
    return CachedStrings[1001];
  }

  public static string CachedText1002()
  {
    return CachedStrings[1002];
  }

  public static string CachedText1003()
  {
    return CachedStrings[1003];
  }

  public static string CachedText1004()
  {
    return CachedStrings[1004];
  }

  public static string CachedText1005()
  {
    return CachedStrings[1005];
  }

  public static string CachedText1006()
  {
    return CachedStrings[1006];
  }

  public static string CachedText1007()
  {
    return CachedStrings[1007];
  }

  public static string CachedText1008()
  {
    return CachedStrings[1008];
  }

  public static string CachedText1009()
  {
    return CachedStrings[1009];
  }

  public static string CachedText1010()
  {
    return CachedStrings[1010];
  }

  public static string CachedText1011()
  {
    return CachedStrings[1011];
  }

  public static string CachedText1012()
  {
    return CachedStrings[1012];
  }

  public static string CachedText1013()
  {
    return CachedStrings[1013];
  }

  public static string CachedText1014()
  {
    return CachedStrings[1014];
  }

  public static string CachedText1015()
  {
    return CachedStrings[1015];
  }

  public static string CachedText1016()
  {
    return CachedStrings[1016];
  }

  public static string CachedText1017()
  {
    return CachedStrings[1017];
  }

  public static string CachedText1018()
  {
    return CachedStrings[1018];
  }

  public static string CachedText1019()
  {
    return CachedStrings[1019];
  }

  public static string CachedText1020()
  {
    return CachedStrings[1020];
  }

  public static string CachedText1021()
  {
    return CachedStrings[1021];
  }

  public static string CachedText1022()
  {
    return CachedStrings[1022];
  }

  public static string CachedText1023()
  {
    return CachedStrings[1023];
  }

  public static string CachedText1024()
  {
    return CachedStrings[1024];
  }

  public static string CachedText1025()
  {
    return CachedStrings[1025];
  }

  public static string CachedText1026()
  {
    return CachedStrings[1026];
  }

  public static string CachedText1027()
  {
    return CachedStrings[1027];
  }

  public static string CachedText1028()
  {
    return CachedStrings[1028];
  }

  public static string CachedText1029()
  {
    return CachedStrings[1029];
  }

  public static string CachedText1030()
  {
    return CachedStrings[1030];
  }

  public static string CachedText1031()
  {
    return CachedStrings[1031];
  }

  public static string CachedText1032()
  {
    return CachedStrings[1032];
  }

  public static string CachedText1033()
  {
    return CachedStrings[1033];
  }

  public static string CachedText1034()
  {
    return CachedStrings[1034];
  }

  public static string CachedText1035()
  {
    return CachedStrings[1035];
  }

  public static string CachedText1036()
  {
    return CachedStrings[1036];
  }

  public static string CachedText1037()
  {
    return CachedStrings[1037];
  }

  public static string CachedText1038()
  {
    return CachedStrings[1038];
  }

  public static string CachedText1039()
  {
    return CachedStrings[1039];
  }

  public static string CachedText1040()
  {
    return CachedStrings[1040];
  }

  public static string CachedText1041()
  {
    return CachedStrings[1041];
  }

  public static string CachedText1042()
  {
    return CachedStrings[1042];
  }

  public static string CachedText1043()
  {
    return CachedStrings[1043];
  }

  public static string CachedText1044()
  {
    return CachedStrings[1044];
  }

  public static string CachedText1045()
  {
    return CachedStrings[1045];
  }

  public static string CachedText1046()
  {
    return CachedStrings[1046];
  }

  public static string CachedText1047()
  {
    return CachedStrings[1047];
  }

  public static string CachedText1048()
  {
    return CachedStrings[1048];
  }

  public static string CachedText1049()
  {
    return CachedStrings[1049];
  }

  public static string CachedText1050()
  {
    return CachedStrings[1050];
  }

  public static string CachedText1051()
  {
    return CachedStrings[1051];
  }

  public static string CachedText1052()
  {
    return CachedStrings[1052];
  }

  public static string CachedText1053()
  {
    return CachedStrings[1053];
  }

  public static string CachedText1054()
  {
    return CachedStrings[1054];
  }

  public static string CachedText1055()
  {
    return CachedStrings[1055];
  }

  public static string CachedText1056()
  {
    return CachedStrings[1056];
  }

  public static string CachedText1057()
  {
    return CachedStrings[1057];
  }

  public static string CachedText1058()
  {
    return CachedStrings[1058];
  }

  public static string CachedText1059()
  {
    return CachedStrings[1059];
  }

  public static string CachedText1060()
  {
    return CachedStrings[1060];
  }

  public static string CachedText1061()
  {
    return CachedStrings[1061];
  }

  public static string CachedText1062()
  {
    return CachedStrings[1062];
  }

  public static string CachedText1063()
  {
    return CachedStrings[1063];
  }

  public static string CachedText1064()
  {
    return CachedStrings[1064];
  }

  public static string CachedText1065()
  {
    return CachedStrings[1065];
  }

  public static string CachedText1066()
  {
    return CachedStrings[1066];
  }

  public static string CachedText1067()
  {
    return CachedStrings[1067];
  }

  public static string CachedText1068()
  {
    return CachedStrings[1068];
  }

  public static string CachedText1069()
  {
    return CachedStrings[1069];
  }

  public static string CachedText1070()
  {
    return CachedStrings[1070];
  }

  public static string CachedText1071()
  {
    return CachedStrings[1071];
  }

  public static string CachedText1072()
  {
    return CachedStrings[1072];
  }

  public static string CachedText1073()
  {
    return CachedStrings[1073];
  }

  public static string CachedText1074()
  {
    return CachedStrings[1074];
  }

  public static string CachedText1075()
  {
    return CachedStrings[1075];
  }

  public static string CachedText1076()
  {
    return CachedStrings[1076];
  }

  public static string CachedText1077()
  {
    return CachedStrings[1077];
  }

  public static string CachedText1078()
  {
    return CachedStrings[1078];
  }

  public static string CachedText1079()
  {
    return CachedStrings[1079];
  }

  public static string CachedText1080()
  {
    return CachedStrings[1080];
  }

  public static string CachedText1081()
  {
    return CachedStrings[1081];
  }

  public static string CachedText1082()
  {
    return CachedStrings[1082];
  }

  public static string CachedText1083()
  {
    return CachedStrings[1083];
  }

  public static string CachedText1084()
  {
    return CachedStrings[1084];
  }

  public static string CachedText1085()
  {
    return CachedStrings[1085];
  }

  public static string CachedText1086()
  {
    return CachedStrings[1086];
  }

  public static string CachedText1087()
  {
    return CachedStrings[1087];
  }

  public static string CachedText1088()
  {
    return CachedStrings[1088];
  }

  public static string CachedText1089()
  {
    return CachedStrings[1089];
  }

  public static string CachedText1090()
  {
    return CachedStrings[1090];
  }

  public static string CachedText1091()
  {
    return CachedStrings[1091];
  }

  public static string CachedText1092()
  {
    return CachedStrings[1092];
  }

  public static string CachedText1093()
  {
    return CachedStrings[1093];
  }

  public static string CachedText1094()
  {
    return CachedStrings[1094];
  }

  public static string CachedText1095()
  {
    return CachedStrings[1095];
  }

  public static string CachedText1096()
  {
    return CachedStrings[1096];
  }

  public static string CachedText1097()
  {
    return CachedStrings[1097];
  }

  public static string CachedText1098()
  {
    return CachedStrings[1098];
  }

  public static string CachedText1099()
  {
    return CachedStrings[1099];
  }

  public static string CachedText1100()
  {
    return CachedStrings[1100];
  }

  public static string CachedText1101()
  {
    return CachedStrings[1101];
  }

  public static string CachedText1102()
  {
    return CachedStrings[1102];
  }

  public static string CachedText1103()
  {
    return CachedStrings[1103];
  }

  public static string CachedText1104()
  {
    return CachedStrings[1104];
  }

  public static string CachedText1105()
  {
    return CachedStrings[1105];
  }

  public static string CachedText1106()
  {
    return CachedStrings[1106];
  }

  public static string CachedText1107()
  {
    return CachedStrings[1107];
  }

  public static string CachedText1108()
  {
    return CachedStrings[1108];
  }

  public static string CachedText1109()
  {
    return CachedStrings[1109];
  }

  public static string CachedText1110()
  {
    return CachedStrings[1110];
  }

  public static string CachedText1111()
  {
    return CachedStrings[1111];
  }

  public static string CachedText1112()
  {
    return CachedStrings[1112];
  }

  public static string CachedText1113()
  {
    return CachedStrings[1113];
  }

  public static string CachedText1114()
  {
    return CachedStrings[1114];
  }

  public static string CachedText1115()
  {
    return CachedStrings[1115];
  }

  public static string CachedText1116()
  {
    return CachedStrings[1116];
  }

  public static string CachedText1117()
  {
    return CachedStrings[1117];
  }

  public static string CachedText1118()
  {
    return CachedStrings[1118];
  }

  public static string CachedText1119()
  {
    return CachedStrings[1119];
  }

  public static string CachedText1120()
  {
    return CachedStrings[1120];
  }

  public static string CachedText1121()
  {
    return CachedStrings[1121];
  }

  public static string CachedText1122()
  {
    return CachedStrings[1122];
  }

  public static string CachedText1123()
  {
    return CachedStrings[1123];
  }

  public static string CachedText1124()
  {
    return CachedStrings[1124];
  }

  public static string CachedText1125()
  {
    return CachedStrings[1125];
  }

  public static string CachedText1126()
  {
    return CachedStrings[1126];
  }

  public static string CachedText1127()
  {
    return CachedStrings[1127];
  }

  public static string CachedText1128()
  {
    return CachedStrings[1128];
  }

  public static string CachedText1129()
  {
    return CachedStrings[1129];
  }

  public static string CachedText1130()
  {
    return CachedStrings[1130];
  }

  public static string CachedText1131()
  {
    return CachedStrings[1131];
  }

  public static string CachedText1132()
  {
    return CachedStrings[1132];
  }

  public static string CachedText1133()
  {
    return CachedStrings[1133];
  }

  public static string CachedText1134()
  {
    return CachedStrings[1134];
  }

  public static string CachedText1135()
  {
    return CachedStrings[1135];
  }

  public static string CachedText1136()
  {
    return CachedStrings[1136];
  }

  public static string CachedText1137()
  {
    return CachedStrings[1137];
  }

  public static string CachedText1138()
  {
    return CachedStrings[1138];
  }

  public static string CachedText1139()
  {
    return CachedStrings[1139];
  }

  public static string CachedText1140()
  {
    return CachedStrings[1140];
  }

  public static string CachedText1141()
  {
    return CachedStrings[1141];
  }

  public static string CachedText1142()
  {
    return CachedStrings[1142];
  }

  public static string CachedText1143()
  {
    return CachedStrings[1143];
  }

  public static string CachedText1144()
  {
    return CachedStrings[1144];
  }

  public static string CachedText1145()
  {
    return CachedStrings[1145];
  }

  public static string CachedText1146()
  {
    return CachedStrings[1146];
  }

  public static string CachedText1147()
  {
    return CachedStrings[1147];
  }

  public static string CachedText1148()
  {
    return CachedStrings[1148];
  }

  public static string CachedText1149()
  {
    return CachedStrings[1149];
  }

  public static string CachedText1150()
  {
    return CachedStrings[1150];
  }

  public static string CachedText1151()
  {
    return CachedStrings[1151];
  }

  public static string CachedText1152()
  {
    return CachedStrings[1152];
  }

  public static string CachedText1153()
  {
    return CachedStrings[1153];
  }

  public static string CachedText1154()
  {
    return CachedStrings[1154];
  }

  public static string CachedText1155()
  {
    return CachedStrings[1155];
  }

  public static string CachedText1156()
  {
    return CachedStrings[1156];
  }

  public static string CachedText1157()
  {
    return CachedStrings[1157];
  }

  public static string CachedText1158()
  {
    return CachedStrings[1158];
  }

  public static string CachedText1159()
  {
    return CachedStrings[1159];
  }

  public static string CachedText1160()
  {
    return CachedStrings[1160];
  }

  public static string CachedText1161()
  {
    return CachedStrings[1161];
  }

  public static string CachedText1162()
  {
    return CachedStrings[1162];
  }

  public static string CachedText1163()
  {
    return CachedStrings[1163];
  }

  public static string CachedText1164()
  {
    return CachedStrings[1164];
  }

  public static string CachedText1165()
  {
    return CachedStrings[1165];
  }

  public static string CachedText1166()
  {
    return CachedStrings[1166];
  }

  public static string CachedText1167()
  {
    return CachedStrings[1167];
  }

  public static string CachedText1168()
  {
    return CachedStrings[1168];
  }

  public static string CachedText1169()
  {
    return CachedStrings[1169];
  }

  public static string CachedText1170()
  {
    return CachedStrings[1170];
  }

  public static string CachedText1171()
  {
    return CachedStrings[1171];
  }

  public static string CachedText1172()
  {
    return CachedStrings[1172];
  }

  public static string CachedText1173()
  {
    return CachedStrings[1173];
  }

  public static string CachedText1174()
  {
    return CachedStrings[1174];
  }

  public static string CachedText1175()
  {
    return CachedStrings[1175];
  }

  public static string CachedText1176()
  {
    return CachedStrings[1176];
  }

  public static string CachedText1177()
  {
    return CachedStrings[1177];
  }

  public static string CachedText1178()
  {
    return CachedStrings[1178];
  }

  public static string CachedText1179()
  {
    return CachedStrings[1179];
  }

  public static string CachedText1180()
  {
    return CachedStrings[1180];
  }

  public static string CachedText1181()
  {
    return CachedStrings[1181];
  }

  public static string CachedText1182()
  {
    return CachedStrings[1182];
  }

  public static string CachedText1183()
  {
    return CachedStrings[1183];
  }

  public static string CachedText1184()
  {
    return CachedStrings[1184];
  }

  public static string CachedText1185()
  {
    return CachedStrings[1185];
  }

  public static string CachedText1186()
  {
    return CachedStrings[1186];
  }

  public static string CachedText1187()
  {
    return CachedStrings[1187];
  }

  public static string CachedText1188()
  {
    return CachedStrings[1188];
  }

  public static string CachedText1189()
  {
    return CachedStrings[1189];
  }

  public static string CachedText1190()
  {
    return CachedStrings[1190];
  }

  public static string CachedText1191()
  {
    return CachedStrings[1191];
  }

  public static string CachedText1192()
  {
    return CachedStrings[1192];
  }

  public static string CachedText1193()
  {
    return CachedStrings[1193];
  }

  public static string CachedText1194()
  {
    return CachedStrings[1194];
  }

  public static string CachedText1195()
  {
    return CachedStrings[1195];
  }

  public static string CachedText1196()
  {
    return CachedStrings[1196];
  }

  public static string CachedText1197()
  {
    return CachedStrings[1197];
  }

  public static string CachedText1198()
  {
    return CachedStrings[1198];
  }

  public static string CachedText1199()
  {
    return CachedStrings[1199];
  }

  public static string CachedText1200()
  {
    return CachedStrings[1200];
  }

  public static string CachedText1201()
  {
    return CachedStrings[1201];
  }

  public static string CachedText1202()
  {
    return CachedStrings[1202];
  }

  public static string CachedText1203()
  {
    return CachedStrings[1203];
  }

  public static string CachedText1204()
  {
    return CachedStrings[1204];
  }

  public static string CachedText1205()
  {
    return CachedStrings[1205];
  }

  public static string CachedText1206()
  {
    return CachedStrings[1206];
  }

  public static string CachedText1207()
  {
    return CachedStrings[1207];
  }

  public static string CachedText1208()
  {
    return CachedStrings[1208];
  }

  public static string CachedText1209()
  {
    return CachedStrings[1209];
  }

  public static string CachedText1210()
  {
    return CachedStrings[1210];
  }

  public static string CachedText1211()
  {
    return CachedStrings[1211];
  }

  public static string CachedText1212()
  {
    return CachedStrings[1212];
  }

  public static string CachedText1213()
  {
    return CachedStrings[1213];
  }

  public static string CachedText1214()
  {
    return CachedStrings[1214];
  }

  public static string CachedText1215()
  {
    return CachedStrings[1215];
  }

  public static string CachedText1216()
  {
    return CachedStrings[1216];
  }

  public static string CachedText1217()
  {
    return CachedStrings[1217];
  }

  public static string CachedText1218()
  {
    return CachedStrings[1218];
  }

  public static string CachedText1219()
  {
    return CachedStrings[1219];
  }

  public static string CachedText1220()
  {
    return CachedStrings[1220];
  }

  public static string CachedText1221()
  {
    return CachedStrings[1221];
  }

  public static string CachedText1222()
  {
    return CachedStrings[1222];
  }

  public static string CachedText1223()
  {
    return CachedStrings[1223];
  }

  public static string CachedText1224()
  {
    return CachedStrings[1224];
  }

  public static string CachedText1225()
  {
    return CachedStrings[1225];
  }

  public static string CachedText1226()
  {
    return CachedStrings[1226];
  }

  public static string CachedText1227()
  {
    return CachedStrings[1227];
  }

  public static string CachedText1228()
  {
    return CachedStrings[1228];
  }

  public static string CachedText1229()
  {
    return CachedStrings[1229];
  }

  public static string CachedText1309()
  {
    return CachedStrings[1309];
  }

  public static string CachedText1317()
  {
    return CachedStrings[1317];
  }

  public static string CachedText1318()
  {
    return CachedStrings[1318];
  }

  public static string CachedText1319()
  {
    return CachedStrings[1319];
  }

  public static string CachedText1320()
  {
    return CachedStrings[1320];
  }

  public static string CachedText1321()
  {
    return CachedStrings[1321];
  }

  public static string CachedText1322()
  {
    return CachedStrings[1322];
  }

  public static string CachedText1323()
  {
    return CachedStrings[1323];
  }

  public static string CachedText1324()
  {
    return CachedStrings[1324];
  }

  public static string CachedText1325()
  {
    return CachedStrings[1325];
  }

  public static string CachedText1326()
  {
    return CachedStrings[1326];
  }

  public static string CachedText1327()
  {
    return CachedStrings[1327];
  }

  public static string CachedText1328()
  {
    return CachedStrings[1328];
  }

  public static string CachedText1329()
  {
    return CachedStrings[1329];
  }

  public static string CachedText1330()
  {
    return CachedStrings[1330];
  }

  public static string CachedText1331()
  {
    return CachedStrings[1331];
  }

  public static string CachedText1332()
  {
    return CachedStrings[1332];
  }

  public static string CachedText1333()
  {
    return CachedStrings[1333];
  }

  public static string CachedText1334()
  {
    return CachedStrings[1334];
  }

  public static string CachedText1335()
  {
    return CachedStrings[1335];
  }

  public static string CachedText1336()
  {
    return CachedStrings[1336];
  }

  public static string CachedText1337()
  {
    return CachedStrings[1337];
  }

  public static string CachedText1338()
  {
    return CachedStrings[1338];
  }

  public static string CachedText1339()
  {
    return CachedStrings[1339];
  }

  public static string CachedText1340()
  {
    return CachedStrings[1340];
  }

  public static string CachedText1341()
  {
    return CachedStrings[1341];
  }

  public static string CachedText1342()
  {
    return CachedStrings[1342];
  }

  public static string CachedText1343()
  {
    return CachedStrings[1343];
  }

  public static string CachedText1344()
  {
    return CachedStrings[1344];
  }

  public static string CachedText1345()
  {
    return CachedStrings[1345];
  }

  public static string CachedText1346()
  {
    return CachedStrings[1346];
  }

  public static string CachedText1347()
  {
    return CachedStrings[1347];
  }

  public static string CachedText1348()
  {
    return CachedStrings[1348];
  }

  public static string CachedText1349()
  {
    return CachedStrings[1349];
  }

  public static string CachedText1350()
  {
    return CachedStrings[1350];
  }

  public static string CachedText1351()
  {
    return CachedStrings[1351];
  }

  public static string CachedText1352()
  {
    return CachedStrings[1352];
  }

  public static string CachedText1353()
  {
    return CachedStrings[1353];
  }

  public static string CachedText1354()
  {
    return CachedStrings[1354];
  }

  public static string CachedText1371()
  {
    return CachedStrings[1371];
  }

  public static string CachedText1372()
  {
    return CachedStrings[1372];
  }

  public static string CachedText1378()
  {
    return CachedStrings[1378];
  }

  public static string CachedText1387()
  {
    return CachedStrings[1387];
  }

  public static string CachedText1452()
  {
    return CachedStrings[1452];
  }

  public static string CachedText1494()
  {
    return CachedStrings[1494];
  }

  public static string CachedText1547()
  {
    return CachedStrings[1547];
  }

  public static string CachedText1549()
  {
    return CachedStrings[1549];
  }

  public static string CachedText1550()
  {
    return CachedStrings[1550];
  }

  public static string CachedText1551()
  {
    return CachedStrings[1551];
  }

  public static string CachedText1632()
  {
    return CachedStrings[1632];
  }

  public static string CachedText1633()
  {
    return CachedStrings[1633];
  }

  public static string CachedText1634()
  {
    return CachedStrings[1634];
  }

  public static string CachedText1635()
  {
    return CachedStrings[1635];
  }

  public static string CachedText1636()
  {
    return CachedStrings[1636];
  }

  public static string CachedText1637()
  {
    return CachedStrings[1637];
  }

  public static string CachedText1638()
  {
    return CachedStrings[1638];
  }

  public static string CachedText1639()
  {
    return CachedStrings[1639];
  }

  public static string CachedText1640()
  {
    return CachedStrings[1640];
  }

  public static string CachedText1641()
  {
    return CachedStrings[1641];
  }

  public static string CachedText1642()
  {
    return CachedStrings[1642];
  }

  public static string CachedText1643()
  {
    return CachedStrings[1643];
  }

  public static string CachedText1644()
  {
    return CachedStrings[1644];
  }

  public static string CachedText1645()
  {
    return CachedStrings[1645];
  }

  public static string CachedText1646()
  {
    return CachedStrings[1646];
  }

  public static string CachedText1647()
  {
    return CachedStrings[1647];
  }

  public static string CachedText1648()
  {
    return CachedStrings[1648];
  }

  public static string CachedText1649()
  {
    return CachedStrings[1649];
  }

  public static string CachedText1650()
  {
    return CachedStrings[1650];
  }

  public static string CachedText1651()
  {
    return CachedStrings[1651];
  }

  public static string CachedText1716()
  {
    return CachedStrings[1716];
  }

  public static string CachedText1719()
  {
    return CachedStrings[1719];
  }

  public static string CachedText1723()
  {
    return CachedStrings[1723];
  }

  public static string CachedText1821()
  {
    return CachedStrings[1821];
  }

  public static string CachedText1859()
  {
    return CachedStrings[1859];
  }

  public static string CachedText1864()
  {
    return CachedStrings[1864];
  }

  public static string CachedText1878()
  {
    return CachedStrings[1878];
  }

  public static string CachedText1879()
  {
    return CachedStrings[1879];
  }

  public static string CachedText1880()
  {
    return CachedStrings[1880];
  }

  public static string CachedText1881()
  {
    return CachedStrings[1881];
  }

  public static string CachedText1882()
  {
    return CachedStrings[1882];
  }

  public static string CachedText1883()
  {
    return CachedStrings[1883];
  }

  public static string CachedText1884()
  {
    return CachedStrings[1884];
  }

  public static string CachedText1885()
  {
    return CachedStrings[1885];
  }

  public static string CachedText1886()
  {
    return CachedStrings[1886];
  }

  public static string CachedText1887()
  {
    return CachedStrings[1887];
  }

  public static string CachedText1888()
  {
    return CachedStrings[1888];
  }

  public static string CachedText1889()
  {
    return CachedStrings[1889];
  }

  public static string CachedText1890()
  {
    return CachedStrings[1890];
  }

  public static string CachedText1891()
  {
    return CachedStrings[1891];
  }

  public static string CachedText1892()
  {
    return CachedStrings[1892];
  }

  public static string CachedText1893()
  {
    return CachedStrings[1893];
  }

  public static string CachedText1894()
  {
    return CachedStrings[1894];
  }

  public static string CachedText1895()
  {
    return CachedStrings[1895];
  }

  public static string CachedText1896()
  {
    return CachedStrings[1896];
  }

  public static string CachedText1897()
  {
    return CachedStrings[1897];
  }

  public static string CachedText1898()
  {
    return CachedStrings[1898];
  }

  public static string CachedText1899()
  {
    return CachedStrings[1899];
  }

  public static string CachedText1900()
  {
    return CachedStrings[1900];
  }

  public static string CachedText1901()
  {
    return CachedStrings[1901];
  }

  public static string CachedText1902()
  {
    return CachedStrings[1902];
  }

  public static string CachedText1903()
  {
    return CachedStrings[1903];
  }

  public static string CachedText1904()
  {
    return CachedStrings[1904];
  }

  public static string CachedText1905()
  {
    return CachedStrings[1905];
  }

  public static string CachedText1906()
  {
    return CachedStrings[1906];
  }

  public static string CachedText1907()
  {
    return CachedStrings[1907];
  }

  public static string CachedText1908()
  {
    return CachedStrings[1908];
  }

  public static string CachedText1909()
  {
    return CachedStrings[1909];
  }

  public static string CachedText1910()
  {
    return CachedStrings[1910];
  }

  public static string CachedText1911()
  {
    return CachedStrings[1911];
  }

  public static string CachedText1912()
  {
    return CachedStrings[1912];
  }

  public static string CachedText1913()
  {
    return CachedStrings[1913];
  }

  public static string CachedText1914()
  {
    return CachedStrings[1914];
  }

  public static string CachedText1915()
  {
    return CachedStrings[1915];
  }

  public static string CachedText1916()
  {
    return CachedStrings[1916];
  }

  public static string CachedText1917()
  {
    return CachedStrings[1917];
  }

  public static string CachedText1918()
  {
    return CachedStrings[1918];
  }

  public static string CachedText1919()
  {
    return CachedStrings[1919];
  }

  public static string CachedText1920()
  {
    return CachedStrings[1920];
  }

  public static string CachedText1921()
  {
    return CachedStrings[1921];
  }

  public static string CachedText1922()
  {
    return CachedStrings[1922];
  }

  public static string CachedText1923()
  {
    return CachedStrings[1923];
  }

  public static string CachedText1924()
  {
    return CachedStrings[1924];
  }

  public static string CachedText1925()
  {
    return CachedStrings[1925];
  }

  public static string CachedText1926()
  {
    return CachedStrings[1926];
  }

  public static string CachedText1927()
  {
    return CachedStrings[1927];
  }

  public static string CachedText1928()
  {
    return CachedStrings[1928];
  }

  public static string CachedText1929()
  {
    return CachedStrings[1929];
  }

  public static string CachedText1930()
  {
    return CachedStrings[1930];
  }

  public static string CachedText1931()
  {
    return CachedStrings[1931];
  }

  public static string CachedText1932()
  {
    return CachedStrings[1932];
  }

  public static string CachedText1933()
  {
    return CachedStrings[1933];
  }

  public static string CachedText1934()
  {
    return CachedStrings[1934];
  }

  public static string CachedText1935()
  {
    return CachedStrings[1935];
  }

  public static string CachedText1936()
  {
    return CachedStrings[1936];
  }

  public static string CachedText1937()
  {
    return CachedStrings[1937];
  }

  public static string CachedText1938()
  {
    return CachedStrings[1938];
  }

  public static string CachedText1956()
  {
    return CachedStrings[1956];
  }

  public static string CachedText1957()
  {
    return CachedStrings[1957];
  }

  public static string CachedText1961()
  {
    return CachedStrings[1961];
  }

  public static string CachedText1962()
  {
    return CachedStrings[1962];
  }

  public static string CachedText1963()
  {
    return CachedStrings[1963];
  }

  public static string CachedText1964()
  {
    return CachedStrings[1964];
  }

  public static string CachedText1965()
  {
    return CachedStrings[1965];
  }

  public static string CachedText1966()
  {
    return CachedStrings[1966];
  }

  public static string CachedText1967()
  {
    return CachedStrings[1967];
  }

  public static string CachedText1968()
  {
    return CachedStrings[1968];
  }

  public static string CachedText1969()
  {
    return CachedStrings[1969];
  }

  public static string CachedText1970()
  {
    return CachedStrings[1970];
  }

  public static string CachedText1971()
  {
    return CachedStrings[1971];
  }

  public static string CachedText1972()
  {
    return CachedStrings[1972];
  }

  public static string CachedText1973()
  {
    return CachedStrings[1973];
  }

  public static string CachedText1974()
  {
    return CachedStrings[1974];
  }

  public static string CachedText1975()
  {
    return CachedStrings[1975];
  }

  public static string CachedText1976()
  {
    return CachedStrings[1976];
  }

  public static string CachedText1977()
  {
    return CachedStrings[1977];
  }

  public static string CachedText1978()
  {
    return CachedStrings[1978];
  }

  public static string CachedText1979()
  {
    return CachedStrings[1979];
  }

  public static string CachedText1980()
  {
    return CachedStrings[1980];
  }

  public static string CachedText1981()
  {
    return CachedStrings[1981];
  }

  public static string CachedText1982()
  {
    return CachedStrings[1982];
  }

  public static string CachedText1983()
  {
    return CachedStrings[1983];
  }

  public static string CachedText1984()
  {
    return CachedStrings[1984];
  }

  public static string CachedText1996()
  {
    return CachedStrings[1996];
  }

  public static string CachedText1997()
  {
    return CachedStrings[1997];
  }

  public static string CachedText1998()
  {
    return CachedStrings[1998];
  }

  public static string CachedText2001()
  {
    return CachedStrings[2001];
  }

  public static string CachedText2004()
  {
    return CachedStrings[2004];
  }

  public static string CachedText2005()
  {
    return CachedStrings[2005];
  }

  public static string CachedText2009()
  {
    return CachedStrings[2009];
  }

  public static string CachedText2010()
  {
    return CachedStrings[2010];
  }

  public static string CachedText2011()
  {
    return CachedStrings[2011];
  }

  public static string CachedText2012()
  {
    return CachedStrings[2012];
  }

  public static string CachedText2013()
  {
    return CachedStrings[2013];
  }

  public static string CachedText2014()
  {
    return CachedStrings[2014];
  }

  public static string CachedText2015()
  {
    return CachedStrings[2015];
  }

  public static string CachedText2016()
  {
    return CachedStrings[2016];
  }

  public static string CachedText2017()
  {
    return CachedStrings[2017];
  }

  public static string CachedText2019()
  {
    return CachedStrings[2019];
  }

  public static string CachedText2020()
  {
    return CachedStrings[2020];
  }

  public static string CachedText2021()
  {
    return CachedStrings[2021];
  }

  public static string CachedText2022()
  {
    return CachedStrings[2022];
  }

  public static string CachedText2023()
  {
    return CachedStrings[2023];
  }

  public static string CachedText2024()
  {
    return CachedStrings[2024];
  }

  public static string CachedText2025()
  {
    return CachedStrings[2025];
  }

  public static string CachedText2026()
  {
    return CachedStrings[2026];
  }

  public static string CachedText2031()
  {
    return CachedStrings[2031];
  }

  public static string CachedText2032()
  {
    return CachedStrings[2032];
  }

  public static string CachedText2033()
  {
    return CachedStrings[2033];
  }

  public static string CachedText2034()
  {
    return CachedStrings[2034];
  }

  public static string CachedText2035()
  {
    return CachedStrings[2035];
  }

  public static string CachedText2036()
  {
    return CachedStrings[2036];
  }

  public static string CachedText2037()
  {
    return CachedStrings[2037];
  }

  public static string CachedText2038()
  {
    return CachedStrings[2038];
  }

  public static string CachedText2039()
  {
    return CachedStrings[2039];
  }

  public static string CachedText2040()
  {
    return CachedStrings[2040];
  }

  public static string CachedText2041()
  {
    return CachedStrings[2041];
  }

  public static string CachedText2042()
  {
    return CachedStrings[2042];
  }

  public static string CachedText2043()
  {
    return CachedStrings[2043];
  }

  public static string CachedText2044()
  {
    return CachedStrings[2044];
  }

  public static string CachedText2045()
  {
    return CachedStrings[2045];
  }

  public static string CachedText2046()
  {
    return CachedStrings[2046];
  }

  public static string CachedText2047()
  {
    return CachedStrings[2047];
  }

  public static string CachedText2048()
  {
    return CachedStrings[2048];
  }

  public static string CachedText2049()
  {
    return CachedStrings[2049];
  }

  public static string CachedText2050()
  {
    return CachedStrings[2050];
  }

  public static string CachedText2051()
  {
    return CachedStrings[2051];
  }

  public static string CachedText2052()
  {
    return CachedStrings[2052];
  }

  public static string CachedText2053()
  {
    return CachedStrings[2053];
  }

  public static string CachedText2054()
  {
    return CachedStrings[2054];
  }

  public static string CachedText2055()
  {
    return CachedStrings[2055];
  }

  public static string CachedText2064()
  {
    return CachedStrings[2064];
  }

  public static string CachedText2080()
  {
    return CachedStrings[2080];
  }

  public static string CachedText2087()
  {
    return CachedStrings[2087];
  }

  public static string CachedText2102()
  {
    return CachedStrings[2102];
  }

  public static string CachedText2105()
  {
    return CachedStrings[2105];
  }

  public static string CachedText2106()
  {
    return CachedStrings[2106];
  }

  public static string CachedText2107()
  {
    return CachedStrings[2107];
  }

  public static string CachedText2108()
  {
    return CachedStrings[2108];
  }

  public static string CachedText2109()
  {
    return CachedStrings[2109];
  }

  public static string CachedText2115()
  {
    return CachedStrings[2115];
  }

  public static string CachedText2116()
  {
    return CachedStrings[2116];
  }

  public static string CachedText2119()
  {
    return CachedStrings[2119];
  }

  public static string CachedText2120()
  {
    return CachedStrings[2120];
  }

  public static string CachedText2121()
  {
    return CachedStrings[2121];
  }

  public static string CachedText2132()
  {
    return CachedStrings[2132];
  }

  public static string CachedText2133()
  {
    return CachedStrings[2133];
  }

  public static string CachedText2134()
  {
    return CachedStrings[2134];
  }

  public static string CachedText2135()
  {
    return CachedStrings[2135];
  }

  public static string CachedText2136()
  {
    return CachedStrings[2136];
  }

  public static string CachedText2138()
  {
    return CachedStrings[2138];
  }

  public static string CachedText2139()
  {
    return CachedStrings[2139];
  }

  public static string CachedText2140()
  {
    return CachedStrings[2140];
  }

  public static string CachedText2141()
  {
    return CachedStrings[2141];
  }

  public static string CachedText2142()
  {
    return CachedStrings[2142];
  }

  public static string CachedText2143()
  {
    return CachedStrings[2143];
  }

  public static string CachedText2144()
  {
    return CachedStrings[2144];
  }

  public static string CachedText2145()
  {
    return CachedStrings[2145];
  }

  public static string CachedText2146()
  {
    return CachedStrings[2146];
  }

  public static string CachedText2182()
  {
    return CachedStrings[2182];
  }

  public static string CachedText2183()
  {
    return CachedStrings[2183];
  }

  public static string CachedText2184()
  {
    return CachedStrings[2184];
  }

  public static string CachedText2185()
  {
    return CachedStrings[2185];
  }

  public static string CachedText2186()
  {
    return CachedStrings[2186];
  }

  public static string CachedText2188()
  {
    return CachedStrings[2188];
  }

  public static string CachedText2189()
  {
    return CachedStrings[2189];
  }

  public static string CachedText2190()
  {
    return CachedStrings[2190];
  }

  public static string CachedText2191()
  {
    return CachedStrings[2191];
  }

  public static string CachedText2192()
  {
    return CachedStrings[2192];
  }

  public static string CachedText2193()
  {
    return CachedStrings[2193];
  }

  public static string CachedText2195()
  {
    return CachedStrings[2195];
  }

  public static string CachedText2196()
  {
    return CachedStrings[2196];
  }

  public static string CachedText2197()
  {
    return CachedStrings[2197];
  }

  public static string CachedText2198()
  {
    return CachedStrings[2198];
  }

  public static string CachedText2199()
  {
    return CachedStrings[2199];
  }

  public static string CachedText2200()
  {
    return CachedStrings[2200];
  }

  public static string CachedText2201()
  {
    return CachedStrings[2201];
  }

  public static string CachedText2202()
  {
    return CachedStrings[2202];
  }

  public static string CachedText2203()
  {
    return CachedStrings[2203];
  }

  public static string CachedText2204()
  {
    return CachedStrings[2204];
  }

  public static string CachedText2205()
  {
    return CachedStrings[2205];
  }

  public static string CachedText2206()
  {
    return CachedStrings[2206];
  }

  public static string CachedText2207()
  {
    return CachedStrings[2207];
  }

  public static string CachedText2208()
  {
    return CachedStrings[2208];
  }

  public static string CachedText2209()
  {
    return CachedStrings[2209];
  }

  public static string CachedText2210()
  {
    return CachedStrings[2210];
  }

  public static string CachedText2211()
  {
    return CachedStrings[2211];
  }

  public static string CachedText2212()
  {
    return CachedStrings[2212];
  }

  public static string CachedText2213()
  {
    return CachedStrings[2213];
  }

  public static string CachedText2214()
  {
    return CachedStrings[2214];
  }

  public static string CachedText2215()
  {
    return CachedStrings[2215];
  }

  public static string CachedText2216()
  {
    return CachedStrings[2216];
  }

  public static string CachedText2217()
  {
    return CachedStrings[2217];
  }

  public static string CachedText2218()
  {
    return CachedStrings[2218];
  }

  public static string CachedText2219()
  {
    return CachedStrings[2219];
  }

  public static string CachedText2220()
  {
    return CachedStrings[2220];
  }

  public static string CachedText2221()
  {
    return CachedStrings[2221];
  }

  public static string CachedText2222()
  {
    return CachedStrings[2222];
  }

  public static string CachedText2223()
  {
    return CachedStrings[2223];
  }

  public static string CachedText2224()
  {
    return CachedStrings[2224];
  }

  public static string CachedText2225()
  {
    return CachedStrings[2225];
  }

  public static string CachedText2226()
  {
    return CachedStrings[2226];
  }

  public static string CachedText2227()
  {
    return CachedStrings[2227];
  }

  public static string CachedText2228()
  {
    return CachedStrings[2228];
  }

  public static string CachedText2229()
  {
    return CachedStrings[2229];
  }

  public static string CachedText2230()
  {
    return CachedStrings[2230];
  }

  public static string CachedText2231()
  {
    return CachedStrings[2231];
  }

  public static string CachedText2232()
  {
    return CachedStrings[2232];
  }

  public static string CachedText2233()
  {
    return CachedStrings[2233];
  }

  public static string CachedText2234()
  {
    return CachedStrings[2234];
  }

  public static string CachedText2235()
  {
    return CachedStrings[2235];
  }

  public static string CachedText2236()
  {
    return CachedStrings[2236];
  }

  public static string CachedText2237()
  {
    return CachedStrings[2237];
  }

  public static string CachedText2238()
  {
    return CachedStrings[2238];
  }

  public static string CachedText2239()
  {
    return CachedStrings[2239];
  }

  public static string CachedText2240()
  {
    return CachedStrings[2240];
  }

  public static string CachedText2241()
  {
    return CachedStrings[2241];
  }

  public static string CachedText2242()
  {
    return CachedStrings[2242];
  }

  public static string CachedText2243()
  {
    return CachedStrings[2243];
  }

  public static string CachedText2244()
  {
    return CachedStrings[2244];
  }

  public static string CachedText2245()
  {
    return CachedStrings[2245];
  }

  public static string CachedText2246()
  {
    return CachedStrings[2246];
  }

  public static string CachedText2247()
  {
    return CachedStrings[2247];
  }

  public static string CachedText2248()
  {
    return CachedStrings[2248];
  }

  public static string CachedText2249()
  {
    return CachedStrings[2249];
  }

  public static string CachedText2250()
  {
    return CachedStrings[2250];
  }

  public static string CachedText2251()
  {
    return CachedStrings[2251];
  }

  public static string CachedText2252()
  {
    return CachedStrings[2252];
  }

  public static string CachedText2253()
  {
    return CachedStrings[2253];
  }

  public static string CachedText2254()
  {
    return CachedStrings[2254];
  }

  public static string CachedText2255()
  {
    return CachedStrings[2255];
  }

  public static string CachedText2256()
  {
    return CachedStrings[2256];
  }

  public static string CachedText2257()
  {
    return CachedStrings[2257];
  }

  public static string CachedText2258()
  {
    return CachedStrings[2258];
  }

  public static string CachedText2259()
  {
    return CachedStrings[2259];
  }

  public static string CachedText2260()
  {
    return CachedStrings[2260];
  }

  public static string CachedText2261()
  {
    return CachedStrings[2261];
  }

  public static string CachedText2262()
  {
    return CachedStrings[2262];
  }

  public static string CachedText2263()
  {
    return CachedStrings[2263];
  }

  public static string CachedText2264()
  {
    return CachedStrings[2264];
  }

  public static string CachedText2265()
  {
    return CachedStrings[2265];
  }

  public static string CachedText2266()
  {
    return CachedStrings[2266];
  }

  public static string CachedText2267()
  {
    return CachedStrings[2267];
  }

  public static string CachedText2268()
  {
    return CachedStrings[2268];
  }

  public static string CachedText2269()
  {
    return CachedStrings[2269];
  }

  public static string CachedText2270()
  {
    return CachedStrings[2270];
  }

  public static string CachedText2271()
  {
    return CachedStrings[2271];
  }

  public static string CachedText2272()
  {
    return CachedStrings[2272];
  }

  public static string CachedText2273()
  {
    return CachedStrings[2273];
  }

  public static string CachedText2274()
  {
    return CachedStrings[2274];
  }

  public static string CachedText2275()
  {
    return CachedStrings[2275];
  }

  public static string CachedText2276()
  {
    return CachedStrings[2276];
  }

  public static string CachedText2277()
  {
    return CachedStrings[2277];
  }

  public static string CachedText2278()
  {
    return CachedStrings[2278];
  }

  public static string CachedText2279()
  {
    return CachedStrings[2279];
  }

  public static string CachedText2280()
  {
    return CachedStrings[2280];
  }

  public static string CachedText2281()
  {
    return CachedStrings[2281];
  }

  public static string CachedText2282()
  {
    return CachedStrings[2282];
  }

  public static string CachedText2283()
  {
    return CachedStrings[2283];
  }

  public static string CachedText2284()
  {
    return CachedStrings[2284];
  }

  public static string CachedText2285()
  {
    return CachedStrings[2285];
  }

  public static string CachedText2286()
  {
    return CachedStrings[2286];
  }

  public static string CachedText2287()
  {
    return CachedStrings[2287];
  }

  public static string CachedText2288()
  {
    return CachedStrings[2288];
  }

  public static string CachedText2289()
  {
    return CachedStrings[2289];
  }

  public static string CachedText2290()
  {
    return CachedStrings[2290];
  }

  public static string CachedText2291()
  {
    return CachedStrings[2291];
  }

  public static string CachedText2292()
  {
    return CachedStrings[2292];
  }

  public static string CachedText2293()
  {
    return CachedStrings[2293];
  }

  public static string CachedText2294()
  {
    return CachedStrings[2294];
  }

  public static string CachedText2295()
  {
    return CachedStrings[2295];
  }

  public static string CachedText2296()
  {
    return CachedStrings[2296];
  }

  public static string CachedText2297()
  {
    return CachedStrings[2297];
  }

  public static string CachedText2298()
  {
    return CachedStrings[2298];
  }

  public static string CachedText2299()
  {
    return CachedStrings[2299];
  }

  public static string CachedText2300()
  {
    return CachedStrings[2300];
  }

  public static string CachedText2301()
  {
    return CachedStrings[2301];
  }

  public static string CachedText2302()
  {
    return CachedStrings[2302];
  }

  public static string CachedText2303()
  {
    return CachedStrings[2303];
  }

  public static string CachedText2304()
  {
    return CachedStrings[2304];
  }

  public static string CachedText2305()
  {
    return CachedStrings[2305];
  }

  public static string CachedText2306()
  {
    return CachedStrings[2306];
  }

  public static string CachedText2307()
  {
    return CachedStrings[2307];
  }

  public static string CachedText2308()
  {
    return CachedStrings[2308];
  }

  public static string CachedText2309()
  {
    return CachedStrings[2309];
  }

  public static string CachedText2310()
  {
    return CachedStrings[2310];
  }

  public static string CachedText2311()
  {
    return CachedStrings[2311];
  }

  public static string CachedText2312()
  {
    return CachedStrings[2312];
  }

  public static string CachedText2313()
  {
    return CachedStrings[2313];
  }

  public static string CachedText2314()
  {
    return CachedStrings[2314];
  }

  public static string CachedText2315()
  {
    return CachedStrings[2315];
  }

  public static string CachedText2316()
  {
    return CachedStrings[2316];
  }

  public static string CachedText2317()
  {
    return CachedStrings[2317];
  }

  public static string CachedText2318()
  {
    return CachedStrings[2318];
  }

  public static string CachedText2319()
  {
    return CachedStrings[2319];
  }

  public static string CachedText2320()
  {
    return CachedStrings[2320];
  }

  public static string CachedText2347()
  {
    return CachedStrings[2347];
  }

  public static string CachedText2349()
  {
    return CachedStrings[2349];
  }

  public static string CachedText2350()
  {
    return CachedStrings[2350];
  }

  public static string CachedText2352()
  {
    return CachedStrings[2352];
  }

  public static string CachedText2353()
  {
    return CachedStrings[2353];
  }

  public static string CachedText2356()
  {
    return CachedStrings[2356];
  }

  public static string CachedText2357()
  {
    return CachedStrings[2357];
  }

  public static string CachedText2358()
  {
    return CachedStrings[2358];
  }

  public static string CachedText2360()
  {
    return CachedStrings[2360];
  }

  public static string CachedText2362()
  {
    return CachedStrings[2362];
  }

  public static string CachedText2364()
  {
    return CachedStrings[2364];
  }

  public static string CachedText2365()
  {
    return CachedStrings[2365];
  }

  public static string CachedText2368()
  {
    return CachedStrings[2368];
  }

  public static string CachedText2370()
  {
    return CachedStrings[2370];
  }

  public static string CachedText2371()
  {
    return CachedStrings[2371];
  }

  public static string CachedText2373()
  {
    return CachedStrings[2373];
  }

  public static string CachedText2375()
  {
    return CachedStrings[2375];
  }

  public static string CachedText2376()
  {
    return CachedStrings[2376];
  }

  public static string CachedText2377()
  {
    return CachedStrings[2377];
  }

  public static string CachedText2378()
  {
    return CachedStrings[2378];
  }

  public static string CachedText2380()
  {
    return CachedStrings[2380];
  }

  public static string CachedText2381()
  {
    return CachedStrings[2381];
  }

  public static string CachedText2382()
  {
    return CachedStrings[2382];
  }

  public static string CachedText2383()
  {
    return CachedStrings[2383];
  }

  public static string CachedText2384()
  {
    return CachedStrings[2384];
  }

  public static string CachedText2530()
  {
    return CachedStrings[2530];
  }

  public static string CachedText2531()
  {
    return CachedStrings[2531];
  }

  public static string CachedText2532()
  {
    return CachedStrings[2532];
  }

  public static string CachedText2533()
  {
    return CachedStrings[2533];
  }

  public static string CachedText2534()
  {
    return CachedStrings[2534];
  }

  public static string CachedText2535()
  {
    return CachedStrings[2535];
  }

  public static string CachedText2536()
  {
    return CachedStrings[2536];
  }

  public static string CachedText2537()
  {
    return CachedStrings[2537];
  }

  public static string CachedText2538()
  {
    return CachedStrings[2538];
  }

  public static string CachedText2539()
  {
    return CachedStrings[2539];
  }

  public static string CachedText2540()
  {
    return CachedStrings[2540];
  }

  public static string CachedText2541()
  {
    return CachedStrings[2541];
  }

  public static string CachedText2542()
  {
    return CachedStrings[2542];
  }

  public static string CachedText2543()
  {
    return CachedStrings[2543];
  }

  public static string CachedText2615()
  {
    return CachedStrings[2615];
  }

  public static string CachedText2620()
  {
    return CachedStrings[2620];
  }

  public static string CachedText2621()
  {
    return CachedStrings[2621];
  }

  public static string CachedText2622()
  {
    return CachedStrings[2622];
  }

  public static string dq()
  {
    return CachedStrings[2623];
  }

  public static string ee()
  {
    return CachedStrings[2624];
  }

  public static string eF()
  {
    return CachedStrings[2625];
  }

  public static string ef()
  {
    return CachedStrings[2626];
  }

  public static string eG()
  {
    return CachedStrings[2627];
  }

  public static string eg()
  {
    return CachedStrings[2628];
  }

  public static string eH()
  {
    return CachedStrings[2629];
  }

  public static string eh()
  {
    return CachedStrings[2630];
  }

  public static string EI()
  {
    return CachedStrings[2631];
  }

  public static string eI()
  {
    return CachedStrings[2632];
  }

  public static string ei()
  {
    return CachedStrings[2633];
  }

  public static string EN()
  {
    return CachedStrings[2634];
  }

  public static string ey()
  {
    return CachedStrings[2635];
  }

  public static string Fc()
  {
    return CachedStrings[2636];
  }

  public static string ge()
  {
    return CachedStrings[2637];
  }

  public static string gg()
  {
    return CachedStrings[2638];
  }

  public static string gh()
  {
    return CachedStrings[2639];
  }

  public static string gK()
  {
    return CachedStrings[2640];
  }

  public static string gk()
  {
    return CachedStrings[2641];
  }

  public static string gL()
  {
    return CachedStrings[2642];
  }

  public static string gl()
  {
    return CachedStrings[2643];
  }

  public static string gM()
  {
    return CachedStrings[2644];
  }

  public static string gm()
  {
    return CachedStrings[2645];
  }

  public static string gN()
  {
    return CachedStrings[2646];
  }

  public static string gn()
  {
    return CachedStrings[2647];
  }

  public static string GP()
  {
    return CachedStrings[2648];
  }

  public static string hD()
  {
    return CachedStrings[2649];
  }

  public static string IM()
  {
    return CachedStrings[2650];
  }

  public static string Iu()
  {
    return CachedStrings[2651];
  }

  public static string Ju()
  {
    return CachedStrings[2652];
  }

  public static string LinkTargetAsciiBitmap()
  {
    return CachedStrings[2653];
  }

  public static string LinkTargetCharClass()
  {
    return CachedStrings[2654];
  }

  public static string LinkTargetOpener()
  {
    return CachedStrings[2655];
  }

  public static string lV()
  {
    return CachedStrings[2656];
  }

  public static string MS()
  {
    return CachedStrings[2657];
  }

  public static string qt()
  {
    return CachedStrings[2658];
  }

  public static string rS()
  {
    return CachedStrings[2659];
  }

  public static string rU()
  {
    return CachedStrings[2660];
  }

  public static string rv()
  {
    return CachedStrings[2661];
  }

  public static string rY()
  {
    return CachedStrings[2662];
  }

  public static string SB()
  {
    return CachedStrings[2663];
  }

  public static string sQ()
  {
    return CachedStrings[2664];
  }

  public static string sR()
  {
    return CachedStrings[2665];
  }

  public static string Tm()
  {
    return CachedStrings[2666];
  }

  public static string TN()
  {
    return CachedStrings[2667];
  }

  public static string Tn()
  {
    return CachedStrings[2668];
  }

  public static string TO()
  {
    return CachedStrings[2669];
  }

  public static string TQ()
  {
    return CachedStrings[2670];
  }

  public static string Tq()
  {
    return CachedStrings[2671];
  }

  public static string tq()
  {
    return CachedStrings[2672];
  }

  public static string TR()
  {
    return CachedStrings[2673];
  }

  public static string Tr()
  {
    return CachedStrings[2674];
  }

  public static string tR()
  {
    return CachedStrings[2675];
  }

  public static string tr()
  {
    return CachedStrings[2676];
  }

  public static string tS()
  {
    return CachedStrings[2677];
  }

  public static string ts()
  {
    return CachedStrings[2678];
  }

  public static string tT()
  {
    return CachedStrings[2679];
  }

  public static string tt()
  {
    return CachedStrings[2680];
  }

  public static string tU()
  {
    return CachedStrings[2681];
  }

  public static string tu()
  {
    return CachedStrings[2682];
  }

  public static string tV()
  {
    return CachedStrings[2683];
  }

  public static string tv()
  {
    return CachedStrings[2684];
  }

  public static string tW()
  {
    return CachedStrings[2685];
  }

  public static string tw()
  {
    return CachedStrings[2686];
  }

  public static string tX()
  {
    return CachedStrings[2687];
  }

  public static string tx()
  {
    return CachedStrings[2688];
  }

  public static string TY()
  {
    return CachedStrings[2689];
  }

  public static string tY()
  {
    return CachedStrings[2690];
  }

  public static string ty()
  {
    return CachedStrings[2691];
  }

  public static string tZ()
  {
    return CachedStrings[2692];
  }

  public static string tz()
  {
    return CachedStrings[2693];
  }

  public static string UA()
  {
    return CachedStrings[2694];
  }

  public static string Ua()
  {
    return CachedStrings[2695];
  }

  public static string UB()
  {
    return CachedStrings[2696];
  }

  public static string Ub()
  {
    return CachedStrings[2697];
  }

  public static string UC()
  {
    return CachedStrings[2698];
  }

  public static string Uc()
  {
    return CachedStrings[2699];
  }

  public static string UD()
  {
    return CachedStrings[2700];
  }

  public static string Ud()
  {
    return CachedStrings[2701];
  }

  public static string UE()
  {
    return CachedStrings[2702];
  }

  public static string Ue()
  {
    return CachedStrings[2703];
  }

  public static string UF()
  {
    return CachedStrings[2704];
  }

  public static string uw()
  {
    return CachedStrings[2705];
  }

  public static string uX()
  {
    return CachedStrings[2706];
  }

  public static string ux()
  {
    return CachedStrings[2707];
  }

  public static string Yo()
  {
    return CachedStrings[2708];
  }

  public static string YP()
  {
    return CachedStrings[2709];
  }

  public static string Yp()
  {
    return CachedStrings[2710];
  }

  public static string YQ()
  {
    return CachedStrings[2711];
  }

  public static string Yq()
  {
    return CachedStrings[2712];
  }

  public static string Zo()
  {
    return CachedStrings[2713];
  }
}
