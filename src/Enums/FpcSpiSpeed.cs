namespace SensorApiNet.Enums
{
    //Notice that the algorithmic calculation of SPI frequency was not matching the 'official' values given below
    //when comparing with a scope. Hence we have kept the values not matching the algorithm
    public enum FpcSpiSpeed
    {
        /// <summary>
        /// Each value is a clock selector and not a frequency, and the gaps after 0x0B mean only
        /// the listed selectors are named.
        /// </summary>
        FPC_SPI_CLK_30_MHZ = 0x00,
        FPC_SPI_CLK_15_MHZ = 0x01,
        FPC_SPI_CLK_10_MHZ = 0x02,
        FPC_SPI_CLK_7_5_MHZ = 0x03,
        FPC_SPI_CLK_6_MHZ = 0x04,
        FPC_SPI_CLK_5_MHZ = 0x05,
        FPC_SPI_CLK_4_29_MHZ = 0x06,
        FPC_SPI_CLK_3_75_MHZ = 0x07,
        FPC_SPI_CLK_3_33_MHZ = 0x08,
        FPC_SPI_CLK_3_MHZ = 0x09,
        FPC_SPI_CLK_2_7_MHZ = 0x0A,
        FPC_SPI_CLK_2_5_MHZ = 0x0B,
        FPC_SPI_CLK_1_6_MHZ = 0x11,
        FPC_SPI_CLK_1_5_MHZ = 0x13,
        FPC_SPI_CLK_1_MHZ = 0x1D,
        FPC_SPI_CLK_0_8_MHZ = 0x25
    }
}
