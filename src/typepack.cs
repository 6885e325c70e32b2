namespace InSim
{
    /// <summary>
    /// The packet types of InSim version 4, by their number in byte 1 of each packet.
    /// </summary>
    public enum TypePack
    {
        ISP_NONE, ISP_ISI, ISP_VER, ISP_TINY, ISP_SMALL, ISP_STA, ISP_SCH, ISP_SFP, ISP_SCC, ISP_CPP,
        ISP_ISM, ISP_MSO, ISP_III, ISP_MST, ISP_MTC, ISP_MOD, ISP_VTN, ISP_RST, ISP_NCN, ISP_CNL,
        ISP_CPR, ISP_NPL, ISP_PLP, ISP_PLL, ISP_LAP, ISP_SPX, ISP_PIT, ISP_PSF, ISP_PLA, ISP_CCH,
        ISP_PEN, ISP_TOC, ISP_FLG, ISP_PFL, ISP_FIN, ISP_RES, ISP_REO, ISP_NLP, ISP_MCI, ISP_MSX,
        ISP_MSL, ISP_CRS, ISP_BFN, ISP_AXI, ISP_AXO, ISP_BTN, ISP_BTC, ISP_BTT, ISP_RIP, ISP_SSH
    }

    // The subtypes of IS_TINY and IS_SMALL that the encoder sends.
    public enum SubTypeTiny
    {
        TINY_NONE = 0, TINY_VER = 1, TINY_CLOSE = 2, TINY_SCP = 6, TINY_SST = 7, TINY_REN = 11,
        TINY_NCN = 13, TINY_NPL = 14, TINY_REO = 18, TINY_RST = 19
    }

    public enum SubTypeSmall
    {
        SMALL_SSG = 2, SMALL_NLI = 7
    }
}
