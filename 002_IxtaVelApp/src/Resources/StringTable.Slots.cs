/*
 * Gives the rest of the app fixed-index read access to the strings field of the partial
 * StringTable class, with one public static parameterless method per slot. Each accessor indexes
 * strings with a literal constant and returns the element as is, with no check, fallback or
 * caching. A call therefore reads the field at that moment and yields whatever the slot holds,
 * null included. The indexes rise by one from method to method, 397 through 550, and the methods
 * appear in ordinal (case-sensitive, uppercase before lowercase) order of their names, so a slot
 * can be worked out from a name's place in that order. The methods share only the strings field
 * and can be called in any order.
 */
namespace Resources
{
    // Accessors the app calls that the generated part of the table lacks. Each returns its own slot
    // of strings; they take the slots after Text396.
    internal partial class StringTable
    {
        /// <summary>
        /// DH is first in the ordinal order and reads 397, and each later method adds one, so the
        /// n-th name reads slot 396 + n. The slot is a literal in each body, not derived from
        /// position, so moving or inserting a method leaves every other method's slot unchanged but
        /// breaks this name-to-slot rule.
        /// </summary>
        public static string DH()
        {
            return strings[397];
        }

        public static string DJ()
        {
            return strings[398];
        }

        public static string DK()
        {
            return strings[399];
        }

        /// <summary>
        /// Dq sorts after DK because lowercase letters follow uppercase ones in ordinal order,
        /// which is why the mixed-case names Dq and Dx sit at 400 and 401, right after DK at 399.
        /// </summary>
        public static string Dq()
        {
            return strings[400];
        }

        public static string Dx()
        {
            return strings[401];
        }

        public static string FE()
        {
            return strings[402];
        }

        public static string FK()
        {
            return strings[403];
        }

        public static string FZ()
        {
            return strings[404];
        }

        public static string Fk()
        {
            return strings[405];
        }

        public static string Fl()
        {
            return strings[406];
        }

        public static string Fz()
        {
            return strings[407];
        }

        /// <summary>
        /// Worked example of the rule: GD is the twelfth name, after DH, DJ, DK, Dq, Dx, FE, FK,
        /// FZ, Fk, Fl and Fz, so it reads 396 + 12 = 408. It is a separate method from gD further
        /// down, which reads slot 530, because C# names are case-sensitive.
        /// </summary>
        public static string GD()
        {
            return strings[408];
        }

        public static string GH()
        {
            return strings[409];
        }

        public static string GN()
        {
            return strings[410];
        }

        public static string GO()
        {
            return strings[411];
        }

        public static string GP()
        {
            return strings[412];
        }

        public static string GQ()
        {
            return strings[413];
        }

        /// <summary>
        /// GR reads 414 while gR reads 531. The two differ only in letter case, so a call that gets
        /// the case wrong still compiles and silently returns the other slot.
        /// </summary>
        public static string GR()
        {
            return strings[414];
        }

        public static string GS()
        {
            return strings[415];
        }

        public static string GT()
        {
            return strings[416];
        }

        public static string GU()
        {
            return strings[417];
        }

        public static string GV()
        {
            return strings[418];
        }

        public static string GW()
        {
            return strings[419];
        }

        public static string GX()
        {
            return strings[420];
        }

        public static string GY()
        {
            return strings[421];
        }

        public static string GZ()
        {
            return strings[422];
        }

        /// <summary>
        /// After GZ at 422 the G names switch to lowercase second letters, starting here with Gb at
        /// 423. Gb and gb (533) are another pair told apart only by case.
        /// </summary>
        public static string Gb()
        {
            return strings[423];
        }

        public static string Ge()
        {
            return strings[424];
        }

        public static string Gn()
        {
            return strings[425];
        }

        public static string Go()
        {
            return strings[426];
        }

        public static string Gp()
        {
            return strings[427];
        }

        public static string Gq()
        {
            return strings[428];
        }

        public static string Gr()
        {
            return strings[429];
        }

        public static string Gs()
        {
            return strings[430];
        }

        public static string Gt()
        {
            return strings[431];
        }

        public static string Gu()
        {
            return strings[432];
        }

        public static string Gv()
        {
            return strings[433];
        }

        public static string Gw()
        {
            return strings[434];
        }

        /// <summary>
        /// Gx reads 435 and gx reads 535: the same letters map to slots 100 apart.
        /// </summary>
        public static string Gx()
        {
            return strings[435];
        }

        public static string Gy()
        {
            return strings[436];
        }

        public static string Gz()
        {
            return strings[437];
        }

        public static string HC()
        {
            return strings[438];
        }

        /// <summary>
        /// HN reads 439, while the lowercase-initial hN reads 536.
        /// </summary>
        public static string HN()
        {
            return strings[439];
        }

        public static string IR()
        {
            return strings[440];
        }

        public static string Jw()
        {
            return strings[441];
        }

        public static string KF()
        {
            return strings[442];
        }

        public static string LY()
        {
            return strings[443];
        }

        public static string MN()
        {
            return strings[444];
        }

        public static string MQ()
        {
            return strings[445];
        }

        public static string MR()
        {
            return strings[446];
        }

        public static string MS()
        {
            return strings[447];
        }

        public static string MT()
        {
            return strings[448];
        }

        public static string MU()
        {
            return strings[449];
        }

        public static string MV()
        {
            return strings[450];
        }

        public static string MW()
        {
            return strings[451];
        }

        public static string MX()
        {
            return strings[452];
        }

        public static string MY()
        {
            return strings[453];
        }

        public static string MZ()
        {
            return strings[454];
        }

        /// <summary>
        /// Mm starts the mixed-case M names at 455, right after MZ at 454, which keeps the run of
        /// slots without gaps.
        /// </summary>
        public static string Mm()
        {
            return strings[455];
        }

        public static string Mp()
        {
            return strings[456];
        }

        public static string Mq()
        {
            return strings[457];
        }

        public static string Mr()
        {
            return strings[458];
        }

        public static string Ms()
        {
            return strings[459];
        }

        public static string Mt()
        {
            return strings[460];
        }

        public static string Mu()
        {
            return strings[461];
        }

        public static string Mv()
        {
            return strings[462];
        }

        public static string Mw()
        {
            return strings[463];
        }

        public static string Mx()
        {
            return strings[464];
        }

        public static string My()
        {
            return strings[465];
        }

        public static string Mz()
        {
            return strings[466];
        }

        /// <summary>
        /// NE opens the N names at 467. The uppercase second letters NE to NU run to 481, then Ng
        /// to Nu take 482 to 496.
        /// </summary>
        public static string NE()
        {
            return strings[467];
        }

        public static string NH()
        {
            return strings[468];
        }

        public static string NI()
        {
            return strings[469];
        }

        public static string NJ()
        {
            return strings[470];
        }

        public static string NK()
        {
            return strings[471];
        }

        public static string NL()
        {
            return strings[472];
        }

        public static string NM()
        {
            return strings[473];
        }

        public static string NN()
        {
            return strings[474];
        }

        public static string NO()
        {
            return strings[475];
        }

        public static string NP()
        {
            return strings[476];
        }

        public static string NQ()
        {
            return strings[477];
        }

        public static string NR()
        {
            return strings[478];
        }

        public static string NS()
        {
            return strings[479];
        }

        public static string NT()
        {
            return strings[480];
        }

        public static string NU()
        {
            return strings[481];
        }

        public static string Ng()
        {
            return strings[482];
        }

        public static string Nh()
        {
            return strings[483];
        }

        public static string Ni()
        {
            return strings[484];
        }

        public static string Nj()
        {
            return strings[485];
        }

        public static string Nk()
        {
            return strings[486];
        }

        public static string Nl()
        {
            return strings[487];
        }

        public static string Nm()
        {
            return strings[488];
        }

        public static string Nn()
        {
            return strings[489];
        }

        public static string No()
        {
            return strings[490];
        }

        public static string Np()
        {
            return strings[491];
        }

        public static string Nq()
        {
            return strings[492];
        }

        public static string Nr()
        {
            return strings[493];
        }

        public static string Ns()
        {
            return strings[494];
        }

        public static string Nt()
        {
            return strings[495];
        }

        public static string Nu()
        {
            return strings[496];
        }

        /// <summary>
        /// PX at 497, Pw at 498 and Px at 499 close the block of uppercase-initial names: 103
        /// accessors covering slots 397 through 499.
        /// </summary>
        public static string PX()
        {
            return strings[497];
        }

        public static string Pw()
        {
            return strings[498];
        }

        public static string Px()
        {
            return strings[499];
        }

        /// <summary>
        /// Lowercase-initial names begin here, with ac at slot 500, and run for 51 accessors to mc
        /// at 550. Together with the uppercase block that makes 154 accessors over 154 consecutive
        /// slots.
        /// </summary>
        public static string ac()
        {
            return strings[500];
        }

        public static string cZ()
        {
            return strings[501];
        }

        /// <summary>
        /// dA reads 502. dQ to dY follow at 503 to 511, and dq to dx at 512 to 519, in the same
        /// uppercase-before-lowercase order as the D names at the top.
        /// </summary>
        public static string dA()
        {
            return strings[502];
        }

        public static string dQ()
        {
            return strings[503];
        }

        public static string dR()
        {
            return strings[504];
        }

        public static string dS()
        {
            return strings[505];
        }

        public static string dT()
        {
            return strings[506];
        }

        public static string dU()
        {
            return strings[507];
        }

        public static string dV()
        {
            return strings[508];
        }

        public static string dW()
        {
            return strings[509];
        }

        public static string dX()
        {
            return strings[510];
        }

        public static string dY()
        {
            return strings[511];
        }

        /// <summary>
        /// dq reads 512 while Dq near the top reads 400. Likewise dx here reads 519 against Dx's
        /// 401, so each of these spellings has to be matched exactly by callers.
        /// </summary>
        public static string dq()
        {
            return strings[512];
        }

        public static string dr()
        {
            return strings[513];
        }

        public static string ds()
        {
            return strings[514];
        }

        public static string dt()
        {
            return strings[515];
        }

        public static string du()
        {
            return strings[516];
        }

        public static string dv()
        {
            return strings[517];
        }

        public static string dw()
        {
            return strings[518];
        }

        public static string dx()
        {
            return strings[519];
        }

        public static string en()
        {
            return strings[520];
        }

        /// <summary>
        /// fA, fB and fC at 521 to 523 come before fa and fb at 524 and 525 for the same ordinal
        /// reason.
        /// </summary>
        public static string fA()
        {
            return strings[521];
        }

        public static string fB()
        {
            return strings[522];
        }

        public static string fC()
        {
            return strings[523];
        }

        public static string fa()
        {
            return strings[524];
        }

        public static string fb()
        {
            return strings[525];
        }

        /// <summary>
        /// fz reads 526 and Fz reads 407, another pair that differs only in case.
        /// </summary>
        public static string fz()
        {
            return strings[526];
        }

        public static string gA()
        {
            return strings[527];
        }

        public static string gB()
        {
            return strings[528];
        }

        public static string gC()
        {
            return strings[529];
        }

        /// <summary>
        /// gD at 530 pairs with GD at 408, and gR just below at 531 pairs with GR at 414.
        /// </summary>
        public static string gD()
        {
            return strings[530];
        }

        public static string gR()
        {
            return strings[531];
        }

        public static string ga()
        {
            return strings[532];
        }

        public static string gb()
        {
            return strings[533];
        }

        public static string gc()
        {
            return strings[534];
        }

        public static string gx()
        {
            return strings[535];
        }

        /// <summary>
        /// hN and hR at 536 and 537 precede hq and hr at 538 and 539, because uppercase N and R
        /// sort before lowercase q and r.
        /// </summary>
        public static string hN()
        {
            return strings[536];
        }

        public static string hR()
        {
            return strings[537];
        }

        public static string hq()
        {
            return strings[538];
        }

        public static string hr()
        {
            return strings[539];
        }

        public static string lM()
        {
            return strings[540];
        }

        public static string lO()
        {
            return strings[541];
        }

        public static string lT()
        {
            return strings[542];
        }

        public static string lU()
        {
            return strings[543];
        }

        /// <summary>
        /// lt at 544 sorts after lU at 543 because lowercase t follows uppercase U in ordinal
        /// order.
        /// </summary>
        public static string lt()
        {
            return strings[544];
        }

        /// <summary>
        /// mA, mB and mC take 545 to 547, and ma, mb and mc take 548 to 550, repeating the
        /// uppercase-first pattern one last time.
        /// </summary>
        public static string mA()
        {
            return strings[545];
        }

        public static string mB()
        {
            return strings[546];
        }

        public static string mC()
        {
            return strings[547];
        }

        public static string ma()
        {
            return strings[548];
        }

        public static string mb()
        {
            return strings[549];
        }

        /// <summary>
        /// mc is the last accessor and reads slot 550, the highest index used here. Like every
        /// other accessor, it passes the element through unchanged.
        /// </summary>
        public static string mc()
        {
            return strings[550];
        }
    }
}
