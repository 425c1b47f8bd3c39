/*
 * Turns strings into lower-case hex ciphertext and back with a Blowfish-style 64-bit block cipher,
 * whose round tables come from a byte key given to the constructor. The constructor mixes the key
 * into private copies of the static P and S tables, then overwrites both copies with a chain of
 * encipherments, so every later call uses tables fixed for that key. Encrypt turns text into bytes
 * with a trailing NUL, zero-pads them to a multiple of 8, enciphers each 8-byte block in place and
 * hex-encodes the result. Decrypt hex-decodes, deciphers each block in place and cuts the text at
 * the first NUL. The static tables are only read, so instances built from different keys do not
 * affect each other, and IniFileEncryption keeps one instance and calls the UTF-8 overloads.
 */
using System;
using System.Linq;
using System.Text;

namespace Encryption
{
    /// <summary>
    /// Uses the Blowfish algorithm with a fixed key
    /// </summary>
    public class NovaBlowfish
    {
        #region fields

        /// <summary>
        /// Number of rounds; the P table holds N + 2 = 18 words, one per round plus one whitening
        /// word at each end, and Encipher, Decipher and the constructor all index p up to N + 1 =
        /// 17.
        /// </summary>
        private const int N = 16;

        // Original P-Array, constant for all NovaBlowfish services
        private static readonly uint[] PArray = new uint[] {
                 608135816u, 2242054355u, 320440878u, 57701188u, 2752067618u, 698298832u,
                 137296536u, 3964562569u, 1160258022u, 953160567u, 3193202383u, 887688300u,
                 3232508343u, 3380367581u, 1065670069u, 3041331479u, 2450970073u, 2306472731u
            };

        // Original S-Blocks, constant for all NovaBlowfish services
        private static readonly uint[,] SBlocks = new uint[,] {
                 { 3509652390u, 3101798381u, 614570311u, 1667834072u, 227898511u, 2069144605u, 3318853667u, 2390351024u,
                   3608508353u, 3864339955u, 1439316330u, 2706671279u, 732546397u, 2950085171u, 999245976u, 1641548236u,
                   4018429277u, 596196993u, 772490370u, 566650946u, 1783734482u, 1861159788u, 2716951837u, 2364442137u,
                   3765401048u, 1322494562u, 936433444u, 122909385u, 3825094682u, 3249098678u, 1761308591u, 1845252383u,
                   3202600964u, 3234572375u, 1434042557u, 1738483198u, 1014306527u, 842905082u, 2656851899u, 3577915638u,
                   1767581616u, 284835224u, 2589189241u, 3789419226u, 4011903706u, 2514213453u, 3499020752u, 2415321851u,
                   1336762016u, 791618072u, 3852520463u, 3030929376u, 375366246u, 3870105701u, 3956125452u, 2428461u,
                   610547355u, 2025931657u, 2200306550u, 3007786442u, 3591329599u, 146436021u, 3059967265u, 1404054877u,
                   1266315497u, 2909710000u, 3970600049u, 422970021u, 1062508698u, 2714934279u, 1289560198u, 157838143u,
                   1753167236u, 1040679964u, 2956646967u, 2920084762u, 3515945977u, 988145025u, 2839830854u, 3795373465u,
                   1314163512u, 750260880u, 3734664991u, 1427272223u, 2052605720u, 3967478842u, 4011595847u, 312560963u,
                   1910503582u, 70604529u, 4069517037u, 2263041392u, 1998579484u, 2151582166u, 3323268794u, 4076293799u,
                   1378068232u, 3820766613u, 3274890735u, 4006520079u, 354530856u, 332179504u, 3044236432u, 4006381244u,
                   1686838959u, 1080580658u, 2605976345u, 4164389018u, 238389289u, 1475708069u, 3451063019u, 1491858159u,
                   1565136089u, 1173283510u, 3343053890u, 3625875870u, 3479347698u, 2132092099u, 157007616u, 1480756522u,
                   863170706u, 2094937945u, 2785509508u, 2842273706u, 2655287854u, 3681803219u, 3317970021u, 356393447u,
                   3913112168u, 1091903735u, 3557303409u, 507115054u, 1301675037u, 3216771564u, 2531993523u, 676362277u,
                   1759253602u, 1329594018u, 2865634940u, 553557557u, 499776247u, 980351604u, 4211799374u, 1431517754u,
                   1437099964u, 2787789398u, 4260947970u, 2512459080u, 133810670u, 845107691u, 628848692u, 236106946u,
                   1797494240u, 2243076622u, 3490871365u, 1414112111u, 172450625u, 2819808352u, 3329971472u, 4045999559u,
                   1719377915u, 3138596744u, 926494387u, 1749200295u, 1779581495u, 443224088u, 1145181785u, 1689216846u,
                   2646376535u, 3523052358u, 2202168115u, 2006996926u, 1314452623u, 1399257539u, 2062231137u, 1181637006u,
                   3104550113u, 3078560182u, 3898220290u, 448347421u, 3703036547u, 1343315457u, 2599980071u, 4028070440u,
                   300326615u, 3150704214u, 1862657033u, 2263052895u, 3981727096u, 508620638u, 1876281319u, 3617206836u,
                   976866871u, 1555064734u, 3574697629u, 3079412587u, 1464380207u, 1393555694u, 691649499u, 2717570544u,
                   3230253752u, 2210423226u, 673620729u, 3341807571u, 2162469141u, 3918593370u, 2530585658u, 530523599u,
                   3760827505u, 3906192525u, 2019492241u, 352677332u, 3286998549u, 457141659u, 1966332200u, 676427537u,
                   1307055953u, 3933900994u, 2830558078u, 2729314320u, 3013232138u, 1539241949u, 3718408830u, 1927990952u,
                   3533431907u, 1947078029u, 1077988104u, 3786409000u, 1866414978u, 1628790961u, 2693282273u, 3759982718u,
                   445679433u, 54117162u, 4154350007u, 3214352940u, 4209349473u, 3066103646u, 3773591054u, 2669647154u,
                   453669953u, 3744833421u, 3847019092u, 370717030u, 4112773975u, 2901442914u, 3734397586u, 3871786941u,
                   3383383037u, 1897031941u, 1393639104u, 3124240540u, 2244738638u, 424198748u, 2429876329u, 3075367218u },
                 { // S[1, k]
                   2564797868u, 1780907670u, 3012652279u, 1901547113u, 1921955416u, 3260701109u, 677414384u, 1614419982u,
                   3174124327u, 2857741204u, 715854006u, 2087905683u, 1947742710u, 1814351708u, 1800124847u, 4213287313u,
                   3917837745u, 3549867205u, 2760122372u, 4142492826u, 3629395816u, 326777828u, 967770486u, 1164943284u,
                   2244026483u, 910128902u, 3490320968u, 2157517691u, 3061402683u, 1084186820u, 1047286709u, 2603652396u,
                   3727903485u, 1170764815u, 442511882u, 4213154764u, 4251020053u, 4246964064u, 3396308128u, 679411651u,
                   3150600392u, 4246832056u, 3069724005u, 2764799539u, 913787905u, 2928710040u, 2949064160u, 4061277028u,
                   1754252060u, 3188594551u, 3043980520u, 4245938359u, 2157278981u, 2008414854u, 2067696032u, 544322398u,
                   4027169054u, 3646575487u, 1653985193u, 2064951626u, 3164325604u, 1461446943u, 3887724982u, 2845806497u,
                   3048417604u, 1235738493u, 1771706367u, 1963543593u, 1531092325u, 4024971509u, 2221992742u, 1052438473u,
                   1386275462u, 2145300060u, 4031777805u, 1018524850u, 2091462646u, 935516892u, 265290510u, 1005194799u,
                   1332590856u, 613907577u, 3650291728u, 778793252u, 1946737175u, 3682934266u, 840292616u, 711312465u,
                   271666773u, 3617834859u, 2549218298u, 3941167025u, 1312622330u, 1382467621u, 2497899128u, 907881277u,
                   4145222326u, 2793130115u, 3194772133u, 3677328699u, 688349552u, 3949051286u, 1282449977u, 1617046695u,
                   431878346u, 1009431731u, 2271191193u, 2548247927u, 3353747414u, 455242339u, 1395535956u, 885456874u,
                   3898914787u, 2745871338u, 4016749493u, 2256883143u, 1535977030u, 1774941330u, 2904115357u, 206960106u,
                   2375253569u, 3421402208u, 435703966u, 3305899714u, 3276092548u, 274041037u, 1899903192u, 2410691914u,
                   2491498743u, 1979897079u, 857797738u, 2535736646u, 2528481711u, 62756741u, 1442658625u, 1392781812u,
                   3611846912u, 3901205900u, 3543621612u, 3656615353u, 1265440854u, 3713745714u, 3640570775u, 545492359u,
                   2702547544u, 1060185593u, 69676912u, 3838209314u, 1090789135u, 3583754449u, 1613405280u, 48312990u,
                   859738849u, 3870952857u, 2511836413u, 2273134842u, 2569994100u, 2716589560u, 1835478071u, 3422617507u,
                   3470491036u, 1364962596u, 3423689081u, 3328846651u, 3079819751u, 298511866u, 168956806u, 3666258015u,
                   4042768518u, 4130873264u, 4028541809u, 3186142756u, 4074634658u, 3367210612u, 2333990788u, 548689776u,
                   3145860560u, 3769228297u, 166772364u, 195405023u, 1463355134u, 2802222074u, 2000651841u, 3237316320u,
                   590932579u, 2428286686u, 1266418056u, 1917689273u, 150775221u, 2975983352u, 1457606340u, 2455994898u,
                   3556439503u, 1336096578u, 3205460757u, 564236357u, 3163844217u, 1183702653u, 2847557200u, 1781354906u,
                   1126444790u, 2615765581u, 2805611233u, 4149409754u, 2276492801u, 2654263191u, 25011837u, 2918365339u,
                   3759777254u, 674977740u, 3983892565u, 2297720250u, 1016092578u, 509813237u, 2975202805u, 3255491064u,
                   942726286u, 4215176142u, 3274259782u, 3714953764u, 1682292957u, 458788160u, 978976581u, 4200891579u,
                   1412390302u, 3881505623u, 1320477388u, 2509781533u, 891333506u, 3885187036u, 1372485963u, 3167212022u,
                   3561995674u, 3331405415u, 1140177722u, 367459370u, 3468074219u, 3808782860u, 379116347u, 3771962079u,
                   1268987020u, 2610507566u, 517658769u, 4247526661u, 2788324899u, 1517677493u, 2176403920u, 846861322u,
                   1655181056u, 2986607138u, 373351379u, 4148612726u, 2330496472u, 50039436u, 2791104160u, 3463963227u },
                 { // S[2, k]
                   805139163u, 3128725573u, 134345442u, 2757295779u, 1904987480u, 2620446009u, 3393288472u, 1822297739u,
                   2024746970u, 1464375394u, 3033291828u, 3018724369u, 3462151702u, 2050118529u, 3300911131u, 1216130144u,
                   3693486850u, 258830323u, 1774776394u, 1728879713u, 2517608232u, 3124490320u, 1724537150u, 2105845187u,
                   1075463327u, 469688178u, 3675253459u, 634681816u, 2540495037u, 1583128258u, 322548459u, 3431023940u,
                   1712269319u, 3523960633u, 3600875718u, 2393238008u, 793779912u, 1395751752u, 445077038u, 2892444358u,
                   3791627101u, 1258075500u, 3532540348u, 1660621633u, 3497959166u, 3937242737u, 2386320175u, 2290661394u,
                   3520065937u, 3933548030u, 413987798u, 2093235073u, 2479649556u, 3344188149u, 3594591187u, 577241275u,
                   1432588573u, 545086370u, 298326376u, 458293330u, 727753846u, 4069977195u, 4281599278u, 146425753u,
                   3681880366u, 2632868024u, 1449415276u, 2690192192u, 1804592342u, 1294809318u, 1669523910u, 1016535060u,
                   3080475397u, 2390574316u, 4028374788u, 629373528u, 2486323059u, 3367335476u, 3972581182u, 847297441u,
                   1866599683u, 1450815602u, 3012275730u, 1343938022u, 3164576444u, 1661551462u, 3712170807u, 1351876610u,
                   2175563734u, 1007753275u, 2663038764u, 2249088522u, 694541497u, 776784248u, 2784771155u, 423175695u,
                   3954048622u, 2977904593u, 1700274565u, 720338349u, 3973924725u, 53804574u, 3583942155u, 2628476075u,
                   2686675385u, 832498133u, 2516031870u, 300782431u, 2531188641u, 2609103871u, 2413381860u, 4264095073u,
                   1108368660u, 3681308437u, 1699691293u, 3830138730u, 4236805024u, 1199868427u, 342012276u, 497939518u,
                   3596610801u, 1082520231u, 3908032597u, 1510255612u, 4258621189u, 1734335097u, 1026095262u, 3873677099u,
                   4132185628u, 3170134830u, 1136121015u, 337727348u, 1895095763u, 2142006736u, 3659876326u, 170690266u,
                   1745797284u, 3045908486u, 3464012697u, 3996768171u, 648242737u, 1749149687u, 1161844396u, 4268468663u,
                   3433638243u, 1593081372u, 2159744348u, 1220612927u, 1078426020u, 4072456591u, 3757631651u, 2942717905u,
                   992217954u, 3732016268u, 1685915746u, 3281911079u, 980381355u, 2568741196u, 660984891u, 3040415634u,
                   2693910283u, 2073328063u, 2150032023u, 309677260u, 111262694u, 1025883608u, 3641502830u, 3200248200u,
                   1618508792u, 2001055236u, 2961195399u, 1430667929u, 4101304120u, 3027628629u, 2221543033u, 2362791313u,
                   296247880u, 1714227617u, 1251581989u, 2709975567u, 2715995803u, 2684532164u, 3277868038u, 6314154u,
                   1405279636u, 3959192993u, 963775037u, 448879540u, 3627908307u, 2726630617u, 908771278u, 1729034894u,
                   2881648439u, 3548522304u, 3593280638u, 2993598910u, 3332601554u, 3581086237u, 2895455976u, 1676643554u,
                   2770207658u, 2414155088u, 1269405062u, 1057255273u, 2601117357u, 753973209u, 3520020182u, 1524020338u,
                   1202760957u, 4174734889u, 4153806404u, 60907813u, 2535922412u, 4120667899u, 55981186u, 2882294119u,
                   933058658u, 1361170020u, 1222529897u, 1770335741u, 1483529935u, 3436315007u, 1043663428u, 2372276910u,
                   2931980059u, 4168226417u, 886195818u, 112762804u, 18488651u, 3141171499u, 791857591u, 3472953795u,
                   3504004811u, 2381918588u, 4074052095u, 261225585u, 3265815641u, 282218597u, 1285071038u, 3550491691u,
                   3317592352u, 3859509063u, 3462560207u, 2224018117u, 2477274417u, 1846949527u, 1280348187u, 1172426758u,
                   3139813346u, 3066810236u, 950779232u, 2007998917u, 2058025392u, 29584100u, 1057563949u, 1469046755u },
                 { // S[3, k]
                   3491422135u, 4046225305u, 2240740374u, 4103290238u, 2182433518u, 720527379u, 3101374703u, 2954791486u,
                   1432378464u, 1676153920u, 289532110u, 1668267050u, 2609353502u, 680887927u, 1713906067u, 1575780402u,
                   3949271944u, 2213823033u, 2652871518u, 2882767088u, 2874225571u, 2130389656u, 2185432712u, 998989502u,
                   1455516326u, 1117454909u, 1240580251u, 4142456567u, 79693498u, 426386531u, 995290223u, 2942221577u,
                   422464435u, 3117677531u, 1076654713u, 3677496056u, 2902807211u, 1040244610u, 3742853595u, 2354009459u,
                   3102740896u, 768725851u, 1274779536u, 3471099624u, 737222580u, 1804850592u, 2390070455u, 2416832540u,
                   3014181293u, 2332172193u, 3465142937u, 3534596313u, 555357303u, 4221384143u, 2921233993u, 1471733935u,
                   1507829418u, 48609733u, 1316178497u, 2589141269u, 2179363840u, 705550613u, 3313849956u, 1854211946u,
                   3289982499u, 2414719590u, 3266420449u, 3826793022u, 2583117782u, 4028980673u, 35572830u, 1802137761u,
                   2857371447u, 1461121720u, 33600511u, 3691585981u, 586499841u, 2599673255u, 2759138881u, 406762289u,
                   4127851711u, 3165620655u, 3704569646u, 2676280711u, 3914038668u, 3294938066u, 616741398u, 322626781u,
                   1594956187u, 1495573769u, 504708206u, 1514023603u, 2582060303u, 2618340202u, 503983604u, 432175456u,
                   3938656102u, 26017576u, 1756076034u, 1533947780u, 1637815568u, 2852348879u, 3416972820u, 3002303598u,
                   1700445008u, 3223435511u, 1648197032u, 375919233u, 2019080857u, 448939670u, 1841049896u, 4001119347u,
                   540939232u, 4207628240u, 1103962373u, 1031889488u, 3251091107u, 1452454533u, 595725824u, 591360097u,
                   1814182875u, 3463918190u, 1641649973u, 2148256476u, 236887753u, 3815195456u, 4050517792u, 3682840055u,
                   2489919796u, 3567386728u, 1342202287u, 3213592640u, 1721773893u, 835421444u, 2882144922u, 3921047035u,
                   664899054u, 2062866102u, 1080764994u, 991055499u, 3940784050u, 3396870395u, 3125318951u, 3499529547u,
                   2581715763u, 2418618748u, 86519011u, 3339683548u, 1569222167u, 1091646820u, 526609435u, 3402727701u,
                   4005476642u, 765654824u, 3888969200u, 4080962846u, 4109958455u, 3681446669u, 3704678404u, 1762651403u,
                   3642056355u, 1983633131u, 4096667949u, 2016342300u, 1274766160u, 3806446537u, 3584813610u, 1692713982u,
                   1610833997u, 3610705100u, 1006657119u, 3210227297u, 2273951170u, 1190975929u, 2438960610u, 3372408396u,
                   1970579870u, 3291629107u, 493813264u, 677966185u, 1338867538u, 233230375u, 1638401717u, 819756386u,
                   3267499572u, 3461946742u, 2089974820u, 3550394620u, 1303187396u, 1817252668u, 3720792119u, 1080033504u,
                   1522871579u, 2579274686u, 3338716283u, 1781952180u, 1699332808u, 1288719814u, 3193889540u, 2592534050u,
                   2633158820u, 3127139286u, 4015350505u, 2012875353u, 993977747u, 36408145u, 2088578344u, 1518925132u,
                   3985898139u, 2031300136u, 3822280332u, 90501309u, 2839152426u, 652014361u, 2327461051u, 3433927263u,
                   2468411793u, 2001714738u, 1679025792u, 151462246u, 471910574u, 1807016891u, 3165965781u, 3208408903u,
                   4132332400u, 2941484381u, 18198404u, 3463356488u, 661792760u, 876946877u, 2686433993u, 2716379847u,
                   3574258232u, 3769707343u, 668550556u, 2610173221u, 314222801u, 3406013506u, 846784868u, 2305946142u,
                   3279303384u, 266596637u, 3443424879u, 4143653529u, 1456262402u, 2295493580u, 1908823572u, 3287448474u,
                   901632758u, 3447102507u, 625454576u, 544563296u, 1291430526u, 3605783033u, 3255363231u, 985887462u }
            };
        // Copy of P-Array to NovaBlowfish instance
        private readonly uint[] p;
        // Copy of S-Blocks to NovaBlowfish instance
        private readonly uint[,] s;

        #endregion

        #region methods

        /// <summary>
        /// Initializes a new instance of the <see cref="NovaBlowfish"/> class.
        /// </summary>
        /// <param name="key">The key to use.</param>
        public NovaBlowfish(byte[] key)
        {
            // Clone gives this instance its own array of uint values, so the key schedule below
            // writes into it without changing PArray, which every instance starts from.
            this.p = PArray.Clone() as uint[];
            // Array.Clone on the two-dimensional table copies all four rows; the constructor later
            // overwrites every entry of this copy.
            this.s = SBlocks.Clone() as uint[,];

            short posP;
            // Cursor into key that wraps to 0 after the last byte, so a short key is repeated and
            // a key longer than 72 bytes (18 words of 4 bytes) has only its first 72 bytes read.
            // An empty key throws IndexOutOfRangeException and a null key throws
            // NullReferenceException at the first read.
            short keypos = 0;
            // First pass: XOR each of the 18 P entries with a 32-bit word drawn from the key,
            // before any encipherment reads p.
            for (posP = 0; posP < (N + 2); posP++)
            {
                // Packs the next four key bytes big-endian into one word; for a 3-byte key {0x41,
                // 0x42, 0x43} the first word is 0x41424341 and the second 0x42434142, because the
                // cursor wraps in the middle of a word and carries over to the next.
                uint data = 0x00000000;
                for (short k = 0; k < 4; ++k)
                {
                    data = (data << 8) | key[keypos];
                    ++keypos;
                    if (keypos >= key.Length) { keypos = 0; }
                }
                p[posP] = p[posP] ^ data;
            }

            // The block starts as all zeros and is not reset between the two loops below, so each
            // Encipher call takes the previous output as input and the whole schedule is one chain
            // of 9 + 512 = 521 encipherments.
            uint datal = 0x00000000;
            uint datar = 0x00000000;
            for (posP = 0; posP < (N + 2); posP += 2)
            {
                // Each call already uses the P entries replaced by earlier iterations, so the
                // order of these writes is part of the key schedule; changing it changes every
                // ciphertext.
                Encipher(ref datal, ref datar);
                p[posP] = datal;
                p[posP + 1] = datar;
            }

            // Fills the four S rows two entries per call, 128 calls per row, continuing the same
            // chain from the P loop; later calls read the S entries just replaced.
            for (short i = 0; i < 4; ++i)
            {
                for (short j = 0; j < 256; j += 2)
                {
                    // s[i, j] and s[i, j + 1] get the left and right outputs; j runs 0, 2, ...,
                    // 254, so entry 255 is written as j + 1 by the last call of each row.
                    Encipher(ref datal, ref datar);
                    s[i, j] = datal;
                    s[i, j + 1] = datar;
                }
            }
        }

        /// <summary>
        /// UTF-8 overloads; Encrypt and Decrypt must be given the same encoding, because both the
        /// byte form of the terminator and the decoding of the text depend on it.
        /// </summary>
        public string Encrypt(string data) => Encrypt(data, Encoding.UTF8);
        /// <summary>
        /// Text encrypted through an explicit other encoding has to be decrypted with that same
        /// encoding rather than through this overload.
        /// </summary>
        public string Decrypt(string data) => Decrypt(data, Encoding.UTF8);

        /// <summary>
        /// Decrypts the specified string.
        /// </summary>
        /// <param name="data">The string to decrypt.</param>
        /// <param name="encoding">The encoding to use.</param>
        /// <returns>The decrypted string.</returns>
        public string Decrypt(string data, Encoding encoding)
        {
            // FromHexString throws on an odd number of digits and Decipher throws when the byte
            // count is not a multiple of 8, so only hex strings whose length is a multiple of 16
            // decode. An empty string yields an empty array, passes both checks and returns an
            // empty string.
            byte[] hData = FromHexString(data);
            // Deciphers in place, so hData then holds the plaintext bytes plus the NUL terminator
            // and zero padding that Encrypt added.
            Decipher(hData);
            return encoding.GetString(LeftOfNullTerminator(hData, encoding));
        }

        /// <summary>
        /// Extracts byte 0 from a uint.
        /// </summary>
        /// <param name="w">The uint.</param>
        /// <returns>Byte 0 from the uint.</returns>
        private static byte WordByte0(uint w)
        {
            // Most significant byte: three divisions by 256 shift right by 24 bits, so 0x12345678
            // gives 0x12; the final % 256 changes nothing, since a uint shifted by 24 is already
            // below 256.
            return (byte)(((w / 256) / 256) / 256 % 256);
        }

        /// <summary>
        /// Extracts byte 1 from a uint.
        /// </summary>
        /// <param name="w">The uint.</param>
        /// <returns>Byte 1 from the uint.</returns>
        private static byte WordByte1(uint w)
        {
            // Second-highest byte: 0x12345678 / 65536 = 0x1234, and % 256 keeps 0x34.
            return (byte)((w / 256) / 256 % 256);
        }

        /// <summary>
        /// Extracts byte 2 from a uint.
        /// </summary>
        /// <param name="w">The uint.</param>
        /// <returns>Byte 2 from the uint.</returns>
        private static byte WordByte2(uint w)
        {
            // Third byte: 0x12345678 / 256 = 0x123456, and % 256 keeps 0x56.
            return (byte)(w / 256 % 256);
        }

        /// <summary>
        /// Extracts byte 3 from a uint.
        /// </summary>
        /// <param name="w">The uint.</param>
        /// <returns>Byte 3 from the uint.</returns>
        private static byte WordByte3(uint w)
        {
            // Least significant byte; 0x12345678 gives 0x78. Together the four helpers split a
            // word from high to low byte, and each result indexes one S row in Round.
            return (byte)(w % 256);
        }

        /// <summary>
        /// Converts byte array to hex string.
        /// </summary>
        /// <param name="bytes">The bytes to convert.</param>
        /// <returns>A hex string.</returns>
        private static string ToHexString(byte[] bytes)
        {
            // Two lower-case digits per byte, high nibble first, so {0xAB, 0x05} becomes ab05; the
            // output is always twice as long as the input, and FromHexString accepts it back.
            StringBuilder hex = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        /// <summary>
        /// Converts hex string to byte array.
        /// </summary>
        /// <param name="hex">The hex string.</param>
        /// <returns>A byte array.</returns>
        private static byte[] FromHexString(string hex)
        {
            // Each byte needs two digits, so an odd length throws before any conversion; a null
            // string throws NullReferenceException here.
            if (hex.Length % 2 == 1)
                throw new Exception("The binary key cannot have an odd number of digits");

            // hex.Length >> 1 is the byte count, half the number of digits.
            byte[] arr = new byte[hex.Length >> 1];

            for (int i = 0; i < hex.Length >> 1; ++i)
            {
                // Character 2i is the high nibble and 2i + 1 the low one: ab12 gives (10 << 4) +
                // 11 = 171 (0xAB) and then 0x12.
                arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
            }

            return arr;
        }

        /// <summary>
        /// Gets the hex value of a character.
        /// </summary>
        /// <param name="hex">The character.</param>
        /// <returns>The hex value.</returns>
        private static int GetHexVal(char hex)
        {
            // Maps by code point: below 58 (the digits 0-9) subtract 48, below 97 (including A-F)
            // subtract 55 so that 'A' is 10, otherwise subtract 87 so that 'a' is 10. Characters
            // outside 0-9, A-F and a-f are not rejected; they give values outside 0-15, which
            // FromHexString combines and truncates to a byte.
            int val = hex;
            //For uppercase & lowercase A-F letters:
            return val - (val < 58 ? 48 : (val < 97 ? 55 : 87));
        }

        /// <summary>
        /// Gets the bytes to left of a null terminator.
        /// </summary>
        /// <param name="nullTerminatedBytes">The blob with terminator.</param>
        /// <param name="encoding">The encoding to use.</param>
        /// <returns>The bytes to left of the terminator.</returns>
        private static byte[] LeftOfNullTerminator(byte[] nullTerminatedBytes, Encoding encoding)
        {
            // The byte form of the terminator depends on the encoding, one 0x00 byte in UTF-8 and
            // two in UTF-16, which is why the match length is read from it instead of being fixed
            // at 1.
            byte[] nullTerminator = encoding.GetBytes("\0");
            int length = nullTerminator.Length;
            // Steps by the terminator length so that matches are tried only at offsets aligned to
            // the encoding's code unit; trailing bytes shorter than one terminator are never
            // examined.
            for (int i = 0; i <= nullTerminatedBytes.Length - length; i += length)
            {
                // Compares the whole terminator at offset i byte by byte; the inner break ends
                // only this comparison, not the search.
                bool nullTerminatorFound = true;
                for (int j = 0; j < length; j++)
                {
                    if (nullTerminatedBytes[i + j] != nullTerminator[j])
                    {
                        nullTerminatorFound = false;
                        break;
                    }
                }

                if (nullTerminatorFound)
                {
                    // Returns the bytes before the first matching terminator. Encrypt appends one
                    // after the text, so this strips it together with the zero padding; text that
                    // itself contains a NUL comes back cut at that first NUL.
                    return nullTerminatedBytes.Take(i).ToArray();
                }
            }
            // No terminator was found, so the whole array is returned, including any trailing
            // bytes.
            return nullTerminatedBytes;
        }

        /// <summary>
        /// Encrypts the specified string
        /// </summary>
        /// <param name="data">The string to encrypt.</param>
        /// <param name="encoding">The encoding to use.</param>
        /// <returns>The encrypted string.</returns>
        public string Encrypt(string data, Encoding encoding)
        {
            //Convert the string to bytes for encryption and add a null terminator so we know where the string ends when we decrypt
            byte[] bytes = encoding.GetBytes(data + "\0");
            //Calculate the padding we need to add to the bytes to make the length a multiple of 8
            int length = bytes.Length;
            // Padding is always 1 to 8 bytes, never 0: 4 bytes (three ASCII characters plus NUL)
            // get 4, while exactly 8 bytes get a full extra block of 8, giving 16. The added bytes
            // are zeros from the new array.
            int padding = 8 - (length % 8);
            //Create a padded byte array from the bytes
            byte[] padded = new byte[length + padding];
            // Copies the text and terminator to the front; the tail of padded keeps its default
            // zero bytes, which also match as terminators on decryption.
            Buffer.BlockCopy(bytes, 0, padded, 0, length);
            //Encode the bytes
            Encipher(padded);
            //Return a hex string representing the encrypted bytes
            return ToHexString(padded);
        }

        /// <summary>
        /// Encrypts a byte array.
        /// </summary>
        /// <param name="data">The bytes to encrypt.</param>
        private void Encipher(byte[] data)
        {
            // Works in place on the caller's array; Encrypt always passes a multiple-of-8 length,
            // so the check below does not throw on that path.
            int length = data.Length;

            if (length % 8 != 0)
                throw new Exception("Invalid Length");

            uint xl;
            uint xr;

            // Each 8-byte block is enciphered on its own with no chaining or IV, so equal 8-byte
            // blocks at block-aligned offsets give equal ciphertext blocks.
            for (int pos = 0; pos < length; pos += 8)
            {
                // BitConverter reads and writes in the machine's byte order
                // (BitConverter.IsLittleEndian), so the ciphertext bytes depend on the byte order
                // of the machine that produced them.
                xl = BitConverter.ToUInt32(data, pos);
                xr = BitConverter.ToUInt32(data, pos + 4);
                Encipher(ref xl, ref xr);
                // Writes the enciphered halves back over the same 8 bytes, in the same byte order
                // used to read them.
                Buffer.BlockCopy(BitConverter.GetBytes(xl), 0, data, pos, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(xr), 0, data, pos + 4, 4);
            }
        }

        /// <summary>
        /// Decrypts a byte array.
        /// </summary>
        /// <param name="data">The bytes to decrypt.</param>
        private void Decipher(byte[] data)
        {
            // Mirror of the byte-array Encipher, with the same block split and byte order but
            // calling Decipher per block; Decrypt reaches this throw with hex input whose digit
            // count is even but not a multiple of 16.
            int length = data.Length;

            if (length % 8 != 0)
                throw new Exception("Invalid Length");

            uint xl;
            uint xr;

            for (int pos = 0; pos < length; pos += 8)
            {
                xl = BitConverter.ToUInt32(data, pos);
                xr = BitConverter.ToUInt32(data, pos + 4);
                Decipher(ref xl, ref xr);
                Buffer.BlockCopy(BitConverter.GetBytes(xl), 0, data, pos, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(xr), 0, data, pos + 4, 4);
            }
        }

        /// <summary>
        /// Encipher two integers.
        /// </summary>
        /// <param name="xl">the first int.</param>
        /// <param name="xr">the second int.</param>
        private void Encipher(ref uint xl, ref uint xr)
        {
            // Works on local copies and assigns the ref parameters only at the end, so the caller
            // sees both halves change together.
            uint buffXl = xl, buffXr = xr;
            //Operation has to start with xor on Xl.
            buffXl ^= p[0];

            // Eight passes of two half-rounds give the 16 rounds, using p[1] to p[16] in order.
            for (uint i = 0; i < N; i += 2)
            {
                // Round(buffXr, buffXl, i + 1) XORs F(buffXl) ^ p[i + 1] into the right half; the
                // next line reads that new right half, so the two lines cannot be swapped.
                buffXr = Round(buffXr, buffXl, i + 1);
                buffXl = Round(buffXl, buffXr, i + 2);
            }

            // Final whitening with p[17], matching p[0] applied at the start.
            buffXr ^= p[N + 1]; //N+1 is the last index of P-Arr.

            // The halves are assigned crossed, so the word that carried p[17] comes out in xl,
            // which is the word Decipher XORs with p[17] first.
            xl = buffXr;
            xr = buffXl;
        }

        /// <summary>
        /// Decipher two integers.
        /// </summary>
        /// <param name="xl">the first int.</param>
        /// <param name="xr">the second int.</param>
        private void Decipher(ref uint xl, ref uint xr)
        {
            // Runs the encipher steps backwards with the same Round, so Decipher(Encipher(x))
            // returns x as long as both use the same p and s.
            uint buffXl = xl, buffXr = xr;

            buffXl ^= p[N + 1];

            // i takes 17, 15, ..., 3, eight passes that use p[16] down to p[1]; the loop stops at
            // i = 1, so i - 2 never wraps the uint.
            for (uint i = N + 1; i > 1; i -= 2)
            {
                // Undoes the last Encipher half-round first: the left half still holds what the
                // forward step read, so F of it with p[i - 1] restores the right half before the
                // left is restored.
                buffXr = Round(buffXr, buffXl, i - 1);
                buffXl = Round(buffXl, buffXr, i - 2);
            }

            // p[0] is undone last because Encipher applied it first.
            buffXr ^= p[0];

            xl = buffXr;
            xr = buffXl;
        }

        /// <summary>
        /// The round function F from Blowfish.
        /// </summary>
        /// <param name="a">NovaBlowfishInput a</param>
        /// <param name="b">NovaBlowfishInput b</param>
        /// <param name="n">Iteration N</param>
        private uint Round(uint a, uint b, uint n)
        {
            // C# binds + tighter than ^, so this is ((((S0[b0] + S1[b1]) ^ S2[b2]) + S3[b3]) ^
            // p[n]) ^ a, with b0 the highest byte of b; the additions wrap modulo 2^32 in the
            // default unchecked context. Because a is XORed in last, applying Round twice with the
            // same b and n restores a, which lets Encipher and Decipher share it.
            return (((s[0, WordByte0(b)] + s[1, WordByte1(b)]) ^ s[2, WordByte2(b)]) + s[3, WordByte3(b)] ^ p[n]) ^ a;
        }
        #endregion
    }
}
