/*
 * Holds a device configuration image in memory and converts it to and from numbered 128-byte
 * blocks, so the whole image moves as a series of block transfers. LoadDataBytes takes a received
 * block, picks the target array and start position from its startIndex, and decodes the bytes into
 * it; GetDataBytes runs the same mapping in reverse to encode one block for sending. Blocks 0–3
 * carry the 256 limits as big-endian 16-bit values, 4–7 the 512 flag bytes, 8–9 the 64 long limits
 * as big-endian 32-bit values, 10–11 the 16 alarm texts, 12–13 the 256 node bytes and 14–15 the 16
 * programmable texts, each text taking 16 ASCII bytes. The L_, F_ and LL_ constants are positions
 * in limits, flags and longLimits, so a caller reads or changes a setting as, for example,
 * limits[L_HIGH_VOLT] between a load and a send. Both methods share the public arrays, so numeric
 * and byte blocks come back byte for byte, while texts pass through ASCII conversion and are
 * padded or cut to 16 bytes.
 */
using System;
using System.Text;
using System.Net;

namespace rensalix
{
    /// <summary>
    /// Class mirroring the custom configuration data in the powcoms SysConfigStruct. This class is used by the
    /// configuration tool to store values that make up the configuration.
    /// </summary>
    public class ConfigData
    {
        /// <summary>
        /// Indexed by the L_ constants and filled 64 values at a time from blocks 0–3. Entries are
        /// signed 16-bit values, so a wire value of 0xFFFF reads back as -1 and nothing above 32767
        /// can be held.
        /// </summary>
        public short[] limits;              // 256 limit bytes
        /// <summary>
        /// Indexed by the F_ constants. Each entry is one raw byte, copied unchanged 128 at a time
        /// through blocks 4–7: block 4 holds positions 0–127 and block 7 holds 384–511.
        /// </summary>
        public byte[] flags;                // 512 flag bytes
        /// <summary>
        /// Indexed by the LL_ constants. Only eight positions have names, but all 64 entries are
        /// carried, 32 per block in blocks 8 and 9, each as four big-endian bytes.
        /// </summary>
        public int[] longLimits;            // 64 long integer limit values
        /// <summary>
        /// Texts as decoded from blocks 10 and 11, 16 characters each with any padding kept.
        /// GetDataBytes encodes from this array, so alarm text edits must be made here.
        /// </summary>
        public string[] externalAlarmTexts; // 16 external alarm texts
        /// <summary>
        /// Upper-case copy of each entry in externalAlarmTexts, made only by LoadDataBytes.
        /// GetDataBytes never reads it, so changing it does not change what GetDataBytes returns,
        /// and it no longer matches if externalAlarmTexts is edited after a load.
        /// </summary>
        public string[] alarmTexts;         // 16 external alarm texts
        /// <summary>
        /// Raw bytes for block 12 (positions 0–127) and block 13 (positions 128–255), copied with
        /// no conversion either way.
        /// </summary>
        public byte[] nodeConfig;           // 256 configuration bytes for node
        /// <summary>
        /// Texts for blocks 14 and 15, eight per block. They are stored and encoded like
        /// externalAlarmTexts, but without an upper-case copy.
        /// </summary>
        public string[] programmableTexts;  // 16 programmable texts

        /// <summary>
        /// Each L_ value indexes limits. Its block is the value divided by 64, and its bytes in
        /// that block are twice the remainder and the byte after: L_HIGH_VOLT = 5 is block 0, bytes
        /// 10–11.
        /// </summary>
        public const short L_U1_REF             = 0;
        public const short L_U2_REF             = 1;
        public const short L_U3_REF             = 2;
        public const short L_U4_REF             = 3;
        public const short L_LOW_VOLT           = 4;
        public const short L_HIGH_VOLT          = 5;
        public const short L_LD_DISCON          = 6;
        public const short L_LD_RECON           = 7;
        public const short L_LD_PART_DISCON     = 8;
        public const short L_HIGH_LOAD          = 9;
        public const short L_RAM_OK_1           = 10;
        public const short L_SYM_LIM            = 11;
        public const short L_TEST_END_VOLT      = 12;
        public const short L_TEST_END_TIME      = 13;
        public const short L_TEST_START_HOUR    = 14;
        public const short L_NO_OF_BATTS        = 15;
        public const short L_BATT_CURRENT       = 16;
        public const short L_OV_SHUTDOWN        = 17;
        public const short L_BOOST_LIM1         = 18;
        public const short L_BOOST_LIM2         = 19;
        public const short L_RAM_OK_2           = 20;
        public const short L_BOOST_TIME         = 21;
        public const short L_BOOST_TIMEFACTOR   = 22;
        public const short L_TEMP_COMP_ADJ      = 23;
        public const short L_TEMP_LIMIT         = 24;
        public const short L_SHUNT_MV           = 25;
        public const short L_SHUNT_A            = 26;
        public const short L_CONFIG_TOOL_ID     = 27;
        public const short L_CONFIG_MIN_VER     = 28;
        public const short L_CONFIG_POWCOMVER   = 29;
        public const short L_CONFIG_TOOLVER     = 30;
        public const short L_MAX_TEMPCOMP_UP    = 31;
        public const short L_MAX_TEMPCOMP_DOWN  = 32;
        public const short L_USER_ID            = 33;
        public const short L_LOW_TEMP_LIM       = 34;
        public const short L_LOW_AC_LIMIT       = 35;
        public const short L_HIGH_AC_LIMIT      = 36;
        public const short L_PLD2_LIMIT         = 37;
        public const short L_PLD3_LIMIT         = 38;
        public const short L_SYS_CURRENT        = 39;
        public const short L_RECTIF_CURRENT     = 40;
        public const short L_RESERVED_14        = 41;
        public const short L_RESERVED_15        = 42;
        public const short L_RESERVED_16        = 43;
        public const short L_RESERVED_17        = 44;
        public const short L_RESERVED_18        = 45;
        public const short L_RESERVED_19        = 46;
        /// <summary>
        /// Thirty-two consecutive positions, 47 to 78. The run crosses a block boundary:
        /// L_EXT_LIMIT1_17 = 64 is slot 0 of block 1, so a change to the whole run needs both block
        /// 0 and block 1 sent.
        /// </summary>
        public const short L_EXT_LIMIT1_0       = 47;
        public const short L_EXT_LIMIT1_1       = 48;
        public const short L_EXT_LIMIT1_2       = 49;
        public const short L_EXT_LIMIT1_3       = 50;
        public const short L_EXT_LIMIT1_4       = 51;
        public const short L_EXT_LIMIT1_5       = 52;
        public const short L_EXT_LIMIT1_6       = 53;
        public const short L_EXT_LIMIT1_7       = 54;
        public const short L_EXT_LIMIT1_8       = 55;
        public const short L_EXT_LIMIT1_9       = 56;
        public const short L_EXT_LIMIT1_10      = 57;
        public const short L_EXT_LIMIT1_11      = 58;
        public const short L_EXT_LIMIT1_12      = 59;
        public const short L_EXT_LIMIT1_13      = 60;
        public const short L_EXT_LIMIT1_14      = 61;
        public const short L_EXT_LIMIT1_15      = 62;
        public const short L_EXT_LIMIT1_16      = 63;
        public const short L_EXT_LIMIT1_17      = 64;
        public const short L_EXT_LIMIT1_18      = 65;
        public const short L_EXT_LIMIT1_19      = 66;
        public const short L_EXT_LIMIT1_20      = 67;
        public const short L_EXT_LIMIT1_21      = 68;
        public const short L_EXT_LIMIT1_22      = 69;
        public const short L_EXT_LIMIT1_23      = 70;
        public const short L_EXT_LIMIT1_24      = 71;
        public const short L_EXT_LIMIT1_25      = 72;
        public const short L_EXT_LIMIT1_26      = 73;
        public const short L_EXT_LIMIT1_27      = 74;
        public const short L_EXT_LIMIT1_28      = 75;
        public const short L_EXT_LIMIT1_29      = 76;
        public const short L_EXT_LIMIT1_30      = 77;
        public const short L_EXT_LIMIT1_31      = 78;
        /// <summary>
        /// Second run of 32 positions, 79 to 110, which lies wholly in block 1 (positions 64–127).
        /// </summary>
        public const short L_EXT_LIMIT2_0       = 79;
        public const short L_EXT_LIMIT2_1       = 80;
        public const short L_EXT_LIMIT2_2       = 81;
        public const short L_EXT_LIMIT2_3       = 82;
        public const short L_EXT_LIMIT2_4       = 83;
        public const short L_EXT_LIMIT2_5       = 84;
        public const short L_EXT_LIMIT2_6       = 85;
        public const short L_EXT_LIMIT2_7       = 86;
        public const short L_EXT_LIMIT2_8       = 87;
        public const short L_EXT_LIMIT2_9       = 88;
        public const short L_EXT_LIMIT2_10      = 89;
        public const short L_EXT_LIMIT2_11      = 90;
        public const short L_EXT_LIMIT2_12      = 91;
        public const short L_EXT_LIMIT2_13      = 92;
        public const short L_EXT_LIMIT2_14      = 93;
        public const short L_EXT_LIMIT2_15      = 94;
        public const short L_EXT_LIMIT2_16      = 95;
        public const short L_EXT_LIMIT2_17      = 96;
        public const short L_EXT_LIMIT2_18      = 97;
        public const short L_EXT_LIMIT2_19      = 98;
        public const short L_EXT_LIMIT2_20      = 99;
        public const short L_EXT_LIMIT2_21      = 100;
        public const short L_EXT_LIMIT2_22      = 101;
        public const short L_EXT_LIMIT2_23      = 102;
        public const short L_EXT_LIMIT2_24      = 103;
        public const short L_EXT_LIMIT2_25      = 104;
        public const short L_EXT_LIMIT2_26      = 105;
        public const short L_EXT_LIMIT2_27      = 106;
        public const short L_EXT_LIMIT2_28      = 107;
        public const short L_EXT_LIMIT2_29      = 108;
        public const short L_EXT_LIMIT2_30      = 109;
        public const short L_EXT_LIMIT2_31      = 110;
        /// <summary>
        /// Eight positions, 111 to 118, all in block 1.
        /// </summary>
        public const short L_USER_LIMIT_0       = 111;
        public const short L_USER_LIMIT_1       = 112;
        public const short L_USER_LIMIT_2       = 113;
        public const short L_USER_LIMIT_3       = 114;
        public const short L_USER_LIMIT_4       = 115;
        public const short L_USER_LIMIT_5       = 116;
        public const short L_USER_LIMIT_6       = 117;
        public const short L_USER_LIMIT_7       = 118;
        /// <summary>
        /// Sixty-four positions, 119 to 182, spanning blocks 1 and 2. L_DCURR_LIMIT_9 = 128 is the
        /// first slot of block 2.
        /// </summary>
        public const short L_DCURR_LIMIT_0      = 119;
        public const short L_DCURR_LIMIT_1      = 120;
        public const short L_DCURR_LIMIT_2      = 121;
        public const short L_DCURR_LIMIT_3      = 122;
        public const short L_DCURR_LIMIT_4      = 123;
        public const short L_DCURR_LIMIT_5      = 124;
        public const short L_DCURR_LIMIT_6      = 125;
        public const short L_DCURR_LIMIT_7      = 126;
        public const short L_DCURR_LIMIT_8      = 127;
        public const short L_DCURR_LIMIT_9      = 128;
        public const short L_DCURR_LIMIT_10     = 129;
        public const short L_DCURR_LIMIT_11     = 130;
        public const short L_DCURR_LIMIT_12     = 131;
        public const short L_DCURR_LIMIT_13     = 132;
        public const short L_DCURR_LIMIT_14     = 133;
        public const short L_DCURR_LIMIT_15     = 134;
        public const short L_DCURR_LIMIT_16     = 135;
        public const short L_DCURR_LIMIT_17     = 136;
        public const short L_DCURR_LIMIT_18     = 137;
        public const short L_DCURR_LIMIT_19     = 138;
        public const short L_DCURR_LIMIT_20     = 139;
        public const short L_DCURR_LIMIT_21     = 140;
        public const short L_DCURR_LIMIT_22     = 141;
        public const short L_DCURR_LIMIT_23     = 142;
        public const short L_DCURR_LIMIT_24     = 143;
        public const short L_DCURR_LIMIT_25     = 144;
        public const short L_DCURR_LIMIT_26     = 145;
        public const short L_DCURR_LIMIT_27     = 146;
        public const short L_DCURR_LIMIT_28     = 147;
        public const short L_DCURR_LIMIT_29     = 148;
        public const short L_DCURR_LIMIT_30     = 149;
        public const short L_DCURR_LIMIT_31     = 150;
        public const short L_DCURR_LIMIT_32     = 151;
        public const short L_DCURR_LIMIT_33     = 152;
        public const short L_DCURR_LIMIT_34     = 153;
        public const short L_DCURR_LIMIT_35     = 154;
        public const short L_DCURR_LIMIT_36     = 155;
        public const short L_DCURR_LIMIT_37     = 156;
        public const short L_DCURR_LIMIT_38     = 157;
        public const short L_DCURR_LIMIT_39     = 158;
        public const short L_DCURR_LIMIT_40     = 159;
        public const short L_DCURR_LIMIT_41     = 160;
        public const short L_DCURR_LIMIT_42     = 161;
        public const short L_DCURR_LIMIT_43     = 162;
        public const short L_DCURR_LIMIT_44     = 163;
        public const short L_DCURR_LIMIT_45     = 164;
        public const short L_DCURR_LIMIT_46     = 165;
        public const short L_DCURR_LIMIT_47     = 166;
        public const short L_DCURR_LIMIT_48     = 167;
        public const short L_DCURR_LIMIT_49     = 168;
        public const short L_DCURR_LIMIT_50     = 169;
        public const short L_DCURR_LIMIT_51     = 170;
        public const short L_DCURR_LIMIT_52     = 171;
        public const short L_DCURR_LIMIT_53     = 172;
        public const short L_DCURR_LIMIT_54     = 173;
        public const short L_DCURR_LIMIT_55     = 174;
        public const short L_DCURR_LIMIT_56     = 175;
        public const short L_DCURR_LIMIT_57     = 176;
        public const short L_DCURR_LIMIT_58     = 177;
        public const short L_DCURR_LIMIT_59     = 178;
        public const short L_DCURR_LIMIT_60     = 179;
        public const short L_DCURR_LIMIT_61     = 180;
        public const short L_DCURR_LIMIT_62     = 181;
        public const short L_DCURR_LIMIT_63     = 182;
        /// <summary>
        /// Positions 183 and 184 sit near the end of block 2. The unnamed positions after them are
        /// still stored, loaded and sent as part of blocks 2 and 3.
        /// </summary>
        public const short L_DCDC_VREF          = 183;
        public const short L_DCDC_OVP           = 184;
        /* Unused limit pos. 185=0xB9 to 207=0xCF */
        public const short L_RUNN_DERATING      = 208;
        /// <summary>
        /// L_RUNN_DERATING = 208 and L_RUNN_TIME = 209 are in block 3 (offset 192) at slots 16 and
        /// 17, which are bytes 32–35 of that block.
        /// </summary>
        public const short L_RUNN_TIME          = 209;
        /* Unused limit pos. 210=0xD2 to 255=0xFF */

        /// <summary>
        /// Flags - Battery charger
        /// </summary>
        public const short F_LANGUAGE                   = 0;
        /// <summary>
        /// Flag positions index flags, one byte each. A flag's block is 4 plus its position divided
        /// by 128, and its byte within the block is the remainder, so F_BAUD = 5 is byte 5 of block
        /// 4.
        /// </summary>
        public const short F_VREF                       = 1;
        public const short F_AUTOTEST                   = 2;
        public const short F_BATTERY_TYPE               = 3;
        public const short F_BATT_CURR_LIM_ENABLE       = 4;
        public const short F_BAUD                       = 5;
        public const short F_NETWORK_ADR                = 6;
        public const short F_AUTOBOOST                  = 7;
        public const short F_TEMP_COMP                  = 8;
        public const short F_BC_LIMIT                   = 9;
        public const short F_PARTIAL_LD                 = 10;
        public const short F_PARTIAL_TIME_LD            = 11;
        public const short F_LD_AL                      = 12;
        public const short F_TIME_LD                    = 13;
        public const short F_LARGE_SYSTEM               = 14;
        public const short F_DUAL_PASSWORD              = 15;
        public const short F_PROM_ID                    = 16;
        public const short F_COM2_PROT                  = 17;
        public const short F_OVP_DISABLE                = 18;
        public const short F_PLD_ON_LOWVOLTAGE          = 19;
        public const short F_FORCED_LVD_PLD             = 20;
        public const short F_MENU_TOP                   = 21;
        public const short F_FUNCTIONS_1                = 22;
        public const short F_FUNCTIONS_2                = 23;
        /// <summary>
        /// Five consecutive bytes, 24 to 28. The relay masks and dial-back filters below use the
        /// same five-byte width.
        /// </summary>
        public const short F_ALARM_MASK_0               = 24;
        public const short F_ALARM_MASK_1               = 25;
        public const short F_ALARM_MASK_2               = 26;
        public const short F_ALARM_MASK_3               = 27;
        public const short F_ALARM_MASK_4               = 28;
        /// <summary>
        /// Twelve five-byte groups, RELE_0 through RELE_11, at positions 29 to 88. Group k starts
        /// at 29 + 5k, so RELE_3 starts at 44.
        /// </summary>
        public const short F_RELE_0_MASK_0              = 29;
        public const short F_RELE_0_MASK_1              = 30;
        public const short F_RELE_0_MASK_2              = 31;
        public const short F_RELE_0_MASK_3              = 32;
        public const short F_RELE_0_MASK_4              = 33;
        public const short F_RELE_1_MASK_0              = 34;
        public const short F_RELE_1_MASK_1              = 35;
        public const short F_RELE_1_MASK_2              = 36;
        public const short F_RELE_1_MASK_3              = 37;
        public const short F_RELE_1_MASK_4              = 38;
        public const short F_RELE_2_MASK_0              = 39;
        public const short F_RELE_2_MASK_1              = 40;
        public const short F_RELE_2_MASK_2              = 41;
        public const short F_RELE_2_MASK_3              = 42;
        public const short F_RELE_2_MASK_4              = 43;
        public const short F_RELE_3_MASK_0              = 44;
        public const short F_RELE_3_MASK_1              = 45;
        public const short F_RELE_3_MASK_2              = 46;
        public const short F_RELE_3_MASK_3              = 47;
        public const short F_RELE_3_MASK_4              = 48;
        public const short F_RELE_4_MASK_0              = 49;
        public const short F_RELE_4_MASK_1              = 50;
        public const short F_RELE_4_MASK_2              = 51;
        public const short F_RELE_4_MASK_3              = 52;
        public const short F_RELE_4_MASK_4              = 53;
        public const short F_RELE_5_MASK_0              = 54;
        public const short F_RELE_5_MASK_1              = 55;
        public const short F_RELE_5_MASK_2              = 56;
        public const short F_RELE_5_MASK_3              = 57;
        public const short F_RELE_5_MASK_4              = 58;
        public const short F_RELE_6_MASK_0              = 59;
        public const short F_RELE_6_MASK_1              = 60;
        public const short F_RELE_6_MASK_2              = 61;
        public const short F_RELE_6_MASK_3              = 62;
        public const short F_RELE_6_MASK_4              = 63;
        public const short F_RELE_7_MASK_0              = 64;
        public const short F_RELE_7_MASK_1              = 65;
        public const short F_RELE_7_MASK_2              = 66;
        public const short F_RELE_7_MASK_3              = 67;
        public const short F_RELE_7_MASK_4              = 68;
        public const short F_RELE_8_MASK_0              = 69;
        public const short F_RELE_8_MASK_1              = 70;
        public const short F_RELE_8_MASK_2              = 71;
        public const short F_RELE_8_MASK_3              = 72;
        public const short F_RELE_8_MASK_4              = 73;
        public const short F_RELE_9_MASK_0              = 74;
        public const short F_RELE_9_MASK_1              = 75;
        public const short F_RELE_9_MASK_2              = 76;
        public const short F_RELE_9_MASK_3              = 77;
        public const short F_RELE_9_MASK_4              = 78;
        public const short F_RELE_10_MASK_0             = 79;
        public const short F_RELE_10_MASK_1             = 80;
        public const short F_RELE_10_MASK_2             = 81;
        public const short F_RELE_10_MASK_3             = 82;
        public const short F_RELE_10_MASK_4             = 83;
        public const short F_RELE_11_MASK_0             = 84;
        public const short F_RELE_11_MASK_1             = 85;
        public const short F_RELE_11_MASK_2             = 86;
        public const short F_RELE_11_MASK_3             = 87;
        public const short F_RELE_11_MASK_4             = 88;
        public const short F_DIAL_BACK_ENABLE           = 89;
        /// <summary>
        /// Five bytes, 90 to 94, following the single enable byte at 89.
        /// </summary>
        public const short F_DIAL_BACK_FILTER_0         = 90;
        public const short F_DIAL_BACK_FILTER_1         = 91;
        public const short F_DIAL_BACK_FILTER_2         = 92;
        public const short F_DIAL_BACK_FILTER_3         = 93;
        public const short F_DIAL_BACK_FILTER_4         = 94;
        /// <summary>
        /// Five runs of 32 bytes fill positions 95 to 254. Block 4 ends at 127, so F_PLS_SOURCE2_0
        /// is its last byte and F_PLS_SOURCE2_1 onward lie in block 5; that group needs both blocks
        /// to be sent whole.
        /// </summary>
        public const short F_PLS_SOURCE1_0              = 95;
        public const short F_PLS_SOURCE1_1              = 96;
        public const short F_PLS_SOURCE1_2              = 97;
        public const short F_PLS_SOURCE1_3              = 98;
        public const short F_PLS_SOURCE1_4              = 99;
        public const short F_PLS_SOURCE1_5              = 100;
        public const short F_PLS_SOURCE1_6              = 101;
        public const short F_PLS_SOURCE1_7              = 102;
        public const short F_PLS_SOURCE1_8              = 103;
        public const short F_PLS_SOURCE1_9              = 104;
        public const short F_PLS_SOURCE1_10             = 105;
        public const short F_PLS_SOURCE1_11             = 106;
        public const short F_PLS_SOURCE1_12             = 107;
        public const short F_PLS_SOURCE1_13             = 108;
        public const short F_PLS_SOURCE1_14             = 109;
        public const short F_PLS_SOURCE1_15             = 110;
        public const short F_PLS_SOURCE1_16             = 111;
        public const short F_PLS_SOURCE1_17             = 112;
        public const short F_PLS_SOURCE1_18             = 113;
        public const short F_PLS_SOURCE1_19             = 114;
        public const short F_PLS_SOURCE1_20             = 115;
        public const short F_PLS_SOURCE1_21             = 116;
        public const short F_PLS_SOURCE1_22             = 117;
        public const short F_PLS_SOURCE1_23             = 118;
        public const short F_PLS_SOURCE1_24             = 119;
        public const short F_PLS_SOURCE1_25             = 120;
        public const short F_PLS_SOURCE1_26             = 121;
        public const short F_PLS_SOURCE1_27             = 122;
        public const short F_PLS_SOURCE1_28             = 123;
        public const short F_PLS_SOURCE1_29             = 124;
        public const short F_PLS_SOURCE1_30             = 125;
        public const short F_PLS_SOURCE1_31             = 126;
        public const short F_PLS_SOURCE2_0              = 127;
        public const short F_PLS_SOURCE2_1              = 128;
        public const short F_PLS_SOURCE2_2              = 129;
        public const short F_PLS_SOURCE2_3              = 130;
        public const short F_PLS_SOURCE2_4              = 131;
        public const short F_PLS_SOURCE2_5              = 132;
        public const short F_PLS_SOURCE2_6              = 133;
        public const short F_PLS_SOURCE2_7              = 134;
        public const short F_PLS_SOURCE2_8              = 135;
        public const short F_PLS_SOURCE2_9              = 136;
        public const short F_PLS_SOURCE2_10             = 137;
        public const short F_PLS_SOURCE2_11             = 138;
        public const short F_PLS_SOURCE2_12             = 139;
        public const short F_PLS_SOURCE2_13             = 140;
        public const short F_PLS_SOURCE2_14             = 141;
        public const short F_PLS_SOURCE2_15             = 142;
        public const short F_PLS_SOURCE2_16             = 143;
        public const short F_PLS_SOURCE2_17             = 144;
        public const short F_PLS_SOURCE2_18             = 145;
        public const short F_PLS_SOURCE2_19             = 146;
        public const short F_PLS_SOURCE2_20             = 147;
        public const short F_PLS_SOURCE2_21             = 148;
        public const short F_PLS_SOURCE2_22             = 149;
        public const short F_PLS_SOURCE2_23             = 150;
        public const short F_PLS_SOURCE2_24             = 151;
        public const short F_PLS_SOURCE2_25             = 152;
        public const short F_PLS_SOURCE2_26             = 153;
        public const short F_PLS_SOURCE2_27             = 154;
        public const short F_PLS_SOURCE2_28             = 155;
        public const short F_PLS_SOURCE2_29             = 156;
        public const short F_PLS_SOURCE2_30             = 157;
        public const short F_PLS_SOURCE2_31             = 158;
        public const short F_PLS_TEST_0                 = 159;
        public const short F_PLS_TEST_1                 = 160;
        public const short F_PLS_TEST_2                 = 161;
        public const short F_PLS_TEST_3                 = 162;
        public const short F_PLS_TEST_4                 = 163;
        public const short F_PLS_TEST_5                 = 164;
        public const short F_PLS_TEST_6                 = 165;
        public const short F_PLS_TEST_7                 = 166;
        public const short F_PLS_TEST_8                 = 167;
        public const short F_PLS_TEST_9                 = 168;
        public const short F_PLS_TEST_10                = 169;
        public const short F_PLS_TEST_11                = 170;
        public const short F_PLS_TEST_12                = 171;
        public const short F_PLS_TEST_13                = 172;
        public const short F_PLS_TEST_14                = 173;
        public const short F_PLS_TEST_15                = 174;
        public const short F_PLS_TEST_16                = 175;
        public const short F_PLS_TEST_17                = 176;
        public const short F_PLS_TEST_18                = 177;
        public const short F_PLS_TEST_19                = 178;
        public const short F_PLS_TEST_20                = 179;
        public const short F_PLS_TEST_21                = 180;
        public const short F_PLS_TEST_22                = 181;
        public const short F_PLS_TEST_23                = 182;
        public const short F_PLS_TEST_24                = 183;
        public const short F_PLS_TEST_25                = 184;
        public const short F_PLS_TEST_26                = 185;
        public const short F_PLS_TEST_27                = 186;
        public const short F_PLS_TEST_28                = 187;
        public const short F_PLS_TEST_29                = 188;
        public const short F_PLS_TEST_30                = 189;
        public const short F_PLS_TEST_31                = 190;
        public const short F_PLS_ACTION1_0              = 191;
        public const short F_PLS_ACTION1_1              = 192;
        public const short F_PLS_ACTION1_2              = 193;
        public const short F_PLS_ACTION1_3              = 194;
        public const short F_PLS_ACTION1_4              = 195;
        public const short F_PLS_ACTION1_5              = 196;
        public const short F_PLS_ACTION1_6              = 197;
        public const short F_PLS_ACTION1_7              = 198;
        public const short F_PLS_ACTION1_8              = 199;
        public const short F_PLS_ACTION1_9              = 200;
        public const short F_PLS_ACTION1_10             = 201;
        public const short F_PLS_ACTION1_11             = 202;
        public const short F_PLS_ACTION1_12             = 203;
        public const short F_PLS_ACTION1_13             = 204;
        public const short F_PLS_ACTION1_14             = 205;
        public const short F_PLS_ACTION1_15             = 206;
        public const short F_PLS_ACTION1_16             = 207;
        public const short F_PLS_ACTION1_17             = 208;
        public const short F_PLS_ACTION1_18             = 209;
        public const short F_PLS_ACTION1_19             = 210;
        public const short F_PLS_ACTION1_20             = 211;
        public const short F_PLS_ACTION1_21             = 212;
        public const short F_PLS_ACTION1_22             = 213;
        public const short F_PLS_ACTION1_23             = 214;
        public const short F_PLS_ACTION1_24             = 215;
        public const short F_PLS_ACTION1_25             = 216;
        public const short F_PLS_ACTION1_26             = 217;
        public const short F_PLS_ACTION1_27             = 218;
        public const short F_PLS_ACTION1_28             = 219;
        public const short F_PLS_ACTION1_29             = 220;
        public const short F_PLS_ACTION1_30             = 221;
        public const short F_PLS_ACTION1_31             = 222;
        public const short F_PLS_ACTION2_0              = 223;
        public const short F_PLS_ACTION2_1              = 224;
        public const short F_PLS_ACTION2_2              = 225;
        public const short F_PLS_ACTION2_3              = 226;
        public const short F_PLS_ACTION2_4              = 227;
        public const short F_PLS_ACTION2_5              = 228;
        public const short F_PLS_ACTION2_6              = 229;
        public const short F_PLS_ACTION2_7              = 230;
        public const short F_PLS_ACTION2_8              = 231;
        public const short F_PLS_ACTION2_9              = 232;
        public const short F_PLS_ACTION2_10             = 233;
        public const short F_PLS_ACTION2_11             = 234;
        public const short F_PLS_ACTION2_12             = 235;
        public const short F_PLS_ACTION2_13             = 236;
        public const short F_PLS_ACTION2_14             = 237;
        public const short F_PLS_ACTION2_15             = 238;
        public const short F_PLS_ACTION2_16             = 239;
        public const short F_PLS_ACTION2_17             = 240;
        public const short F_PLS_ACTION2_18             = 241;
        public const short F_PLS_ACTION2_19             = 242;
        public const short F_PLS_ACTION2_20             = 243;
        public const short F_PLS_ACTION2_21             = 244;
        public const short F_PLS_ACTION2_22             = 245;
        public const short F_PLS_ACTION2_23             = 246;
        public const short F_PLS_ACTION2_24             = 247;
        public const short F_PLS_ACTION2_25             = 248;
        public const short F_PLS_ACTION2_26             = 249;
        public const short F_PLS_ACTION2_27             = 250;
        public const short F_PLS_ACTION2_28             = 251;
        public const short F_PLS_ACTION2_29             = 252;
        public const short F_PLS_ACTION2_30             = 253;
        public const short F_PLS_ACTION2_31             = 254;
        /// <summary>
        /// Position 255 is the last byte of block 5. Every flag position after it lies in block 6
        /// or block 7.
        /// </summary>
        public const short F_RESERVED_255               = 255;

        /// <summary>
        /// Flags - Battery charger
        /// </summary>
        public const short F_CODE0                      = 256;
        /// <summary>
        /// The second half of flags begins with F_CODE0 at 256, byte 0 of block 6. Positions up to
        /// 383 are in block 6 and 384 onward are in block 7.
        /// </summary>
        public const short F_CODE1                      = 257;
        public const short F_CODE2                      = 258;
        public const short F_CODE3                      = 259;
        public const short F_BTEST_BLOCK0               = 260;
        public const short F_BTEST_BLOCK1               = 261;
        public const short F_BTEST_BLOCK2               = 262;
        public const short F_BTEST_BLOCK3               = 263;
        /// <summary>
        /// Three eight-byte groups start at 264, 272 and 280, all inside block 6.
        /// </summary>
        public const short F_EXT_LIM_STATUS_0           = 264;
        public const short F_EXT_LIM_STATUS_1           = 265;
        public const short F_EXT_LIM_STATUS_2           = 266;
        public const short F_EXT_LIM_STATUS_3           = 267;
        public const short F_EXT_LIM_STATUS_4           = 268;
        public const short F_EXT_LIM_STATUS_5           = 269;
        public const short F_EXT_LIM_STATUS_6           = 270;
        public const short F_EXT_LIM_STATUS_7           = 271;
        public const short F_MEASURE_STATUS_0           = 272;
        public const short F_MEASURE_STATUS_1           = 273;
        public const short F_MEASURE_STATUS_2           = 274;
        public const short F_MEASURE_STATUS_3           = 275;
        public const short F_MEASURE_STATUS_4           = 276;
        public const short F_MEASURE_STATUS_5           = 277;
        public const short F_MEASURE_STATUS_6           = 278;
        public const short F_MEASURE_STATUS_7           = 279;
        public const short F_MEASURE_SOURCE_0           = 280;
        public const short F_MEASURE_SOURCE_1           = 281;
        public const short F_MEASURE_SOURCE_2           = 282;
        public const short F_MEASURE_SOURCE_3           = 283;
        public const short F_MEASURE_SOURCE_4           = 284;
        public const short F_MEASURE_SOURCE_5           = 285;
        public const short F_MEASURE_SOURCE_6           = 286;
        public const short F_MEASURE_SOURCE_7           = 287;
        public const short F_PCS_NAME_1                 = 288;
        public const short F_PCS_NAME_2                 = 289;
        public const short F_PCS_NAME_3                 = 290;
        public const short F_DEF_PASSWORD_1             = 291;
        public const short F_DEF_PASSWORD_2             = 292;
        public const short F_DEF_PASSWORD_3             = 293;
        public const short F_DEF_PASSWORD_4             = 294;
        public const short F_TCOMP_THRESHOLD            = 295;
        public const short F_CONTR_TYPE                 = 296;
        public const short F_RESERVED_297               = 297;
        public const short F_RESERVED_298               = 298;
        public const short F_RESERVED_299               = 299;
        public const short F_AUDIBLE_ALARM              = 300;
        public const short F_RECTIFIER_ON_OFF_ALLOWED   = 301;
        public const short F_RECTIFIER_AUTO_ON_OFF_ALLOWED = 302;
        public const short F_RECTIFIER_AUTO_ON_OFF_ENABLED = 303;
        public const short F_NUM_SHUNT                  = 304;
        public const short F_SYMM_INPUTS_0              = 305;
        public const short F_SYMM_INPUTS_1              = 306;
        public const short F_SYMM_INPUTS_2              = 307;
        public const short F_SYMM_INPUTS_3              = 308;
        public const short F_SYMM_INPUTS_4              = 309;
        public const short F_SHORT_INTERVAL_TEST_ON     = 310;
        public const short F_SHORT_INTERVAL_TEST_DAYS   = 311;
        public const short F_SHORT_INTERVAL_TEST_MINS   = 312;
        public const short F_SHORT_INTERVAL_TEST_PERCENT = 313;
        public const short F_DCDC_USED                  = 314;
        public const short F_SLI_USED                   = 315;
        public const short F_RESERVED                   = 316;
        public const short F_SYS_CURR_LIM_ENABLE        = 317;
        public const short F_SC_LIMIT                   = 318;
        public const short F_T2                         = 319;
        public const short F_T3                         = 320;
        public const short F_DCDC_START_ADDRESS         = 321;
        public const short F_FREE                       = 322;
        public const short F_ESM_PC_LOW                 = 323;
        public const short F_ESM_PC_HIGH                = 324;
        public const short F_RECTIF_CURR_LIM_ENABLE     = 325;
        public const short F_RC_LIMIT                   = 326;
        public const short F_HY_ERRV                    = 327;
        public const short F_HY_TIME0                   = 328;
        /// <summary>
        /// F_GENSET_ALLOWED = 329 is byte 73 of block 6 (329 − 256). The positions after it are
        /// still carried in the block transfers.
        /// </summary>
        public const short F_GENSET_ALLOWED             = 329;
        /* Unused flag pos. 330=0x14A to 450=0x1C2, 441=0x1B9 reserved */
        public const short F_BATT_FUSE_LIM_SELECT       = 451;
        /* Unused flag pos. 452=0x1C4 to 454=0x1C6 */
        public const short F_LOW_POWER_SYSTEM           = 455;
        /* Reserved flag pos. 456=0x1C8 to 511=0x1FF, 470 is reserved */

        /// <summary>
        /// LongLimits - Battery charger
        /// </summary>
        public const short LL_PART_DISC_TIME            = 0;
        /// <summary>
        /// Long-limit positions index longLimits. Entries 0–31 travel in block 8 and 32–63 in block
        /// 9, four bytes each, so LL_SYS_POWER = 7 is bytes 28–31 of block 8.
        /// </summary>
        public const short LL_DISC_TIME                 = 1;
        public const short LL_TEST_END_AMPHOUR          = 2;
        public const short LL_BOOST_INTERVAL            = 3;
        public const short LL_SERIAL_NUMBER             = 4;
        public const short LL_CONFIG_NUMBER             = 5;
        public const short LL_ESM_ROT_TIME              = 6;
        public const short LL_SYS_POWER                 = 7;

        /// <summary>
        /// Constructure for a ConfigData object
        /// </summary>
        public ConfigData()
        {
            // These sizes set the ranges every block offset relies on: 4 × 64 shorts, 4 × 128 flag
            // bytes, 2 × 32 ints, 2 × 8 texts per text array and 2 × 128 node bytes. Text entries
            // start as null, and numeric and byte entries start as zero.
            limits = new short[256];
            flags = new byte[512];
            longLimits = new int[64];
            externalAlarmTexts = new string[16];
            alarmTexts = new string[16];
            nodeConfig = new byte[256];
            programmableTexts = new string[16];
        }

        /// <summary>
        /// Load data bytes into Limits, Flags, Long Limits and alarm texts.
        /// </summary>
        /// <param name="dataArray"></param>
        public void LoadDataBytes(DataArray_Response dataArray)
        {
            // Where in the target array this block begins. This table must match the one in
            // GetDataBytes; if the two differed, a value loaded from one block would be sent back
            // in another.
            int offset;
            // Offsets step by the number of entries one 128-byte block fills: 64 for limits, 128
            // for flags and node bytes, 32 for long limits and 8 for texts. Block 2, for example,
            // starts at limits[128].
            switch (dataArray.startIndex)
            {
                case 0:
                    offset = 0;
                    break;
                case 1:
                    offset = 64;
                    break;
                case 2:
                    offset = 128;
                    break;
                case 3:
                    offset = 192;
                    break;
                case 4:
                    // Block 4 starts again at 0 because it targets flags, a different array from
                    // blocks 0–3.
                    offset = 0;
                    break;
                case 5:
                    offset = 128;
                    break;
                case 6:
                    offset = 256;
                    break;
                case 7:
                    offset = 384;
                    break;
                // Blocks 8 and 9 cover longLimits, 32 entries each.
                case 8:
                    offset = 0;
                    break;
                case 9:
                    offset = 32;
                    break;
                // Blocks 10 and 11 cover the alarm text arrays, 8 entries each.
                case 10:
                    offset = 0;
                    break;
                case 11:
                    offset = 8;
                    break;
                // Blocks 12 and 13 cover nodeConfig, 128 bytes each.
                case 12:
                    offset = 0;
                    break;
                case 13:
                    offset = 128;
                    break;
                // Blocks 14 and 15 cover programmableTexts, 8 entries each.
                case 14:
                    offset = 0;
                    break;
                case 15:
                    offset = 8;
                    break;
                // Any startIndex above 15 gets offset 0 here, but the second switch has no case
                // for it, so such a block changes nothing.
                default:
                    offset = 0;
                    break;
            }
            // Chooses the array and the decoding. dataArray.data must hold at least 128 bytes,
            // since every case reads that far. A shorter array throws partway through, after
            // earlier entries of the block are already overwritten.
            switch (dataArray.startIndex)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    // Reads 64 two-byte values from bytes 0–127 of the block.
                    for (int n = 0; n < 64; n++)
                    {
                        // BitConverter reads in the machine's byte order, and NetworkToHostOrder
                        // then swaps on a little-endian machine, so each pair is read as
                        // big-endian. Bytes 0x01, 0x2C give 0x012C = 300, and 0xFF, 0x38 give
                        // -200.
                        limits[n + offset] = IPAddress.NetworkToHostOrder(System.BitConverter.ToInt16(dataArray.data, (n * 2)));
                    }

                    break;
                case 4:
                case 5:
                case 6:
                case 7:
                    // Flag bytes are copied unchanged; block 5 fills positions 128–255.
                    for (int n = 0; n < 128; n++)
                    {
                        flags[n + offset] = dataArray.data[n];
                    }
                    break;
                case 8:
                case 9:
                    for (int n = 0; n < 32; n++)
                    {
                        // Same byte-order rule as the limits, four bytes per value: 0x00, 0x00,
                        // 0x01, 0x00 gives 256. Block 9 fills positions 32–63.
                        longLimits[n + offset] = IPAddress.NetworkToHostOrder(System.BitConverter.ToInt32(dataArray.data, (n * 4)));
                    }

                    break;
                case 10:
                case 11:
                    // Eight 16-byte texts per block, read from bytes n × 16; block 11 fills
                    // entries 8–15.
                    for (int n = 0; n < 8; n++)
                    {
                        string upperText = string.Empty;
                        // Always decodes exactly 16 bytes, so trailing spaces or zero bytes stay
                        // in the string. Bytes above 0x7F decode as '?'.
                        string text = Encoding.ASCII.GetString(dataArray.data, n * 16, 16);
                        // Builds the upper-case copy one character at a time, using the current
                        // culture's casing rules.
                        foreach(char c in text)
                        {
                           upperText += Char.ToUpper(c);
                        }
                        // The unchanged text is the one GetDataBytes encodes later.
                        externalAlarmTexts[n + offset] = text;
                        // Both arrays are written at the same index, so after a load, entry i of
                        // alarmTexts is entry i of externalAlarmTexts in upper case.
                        alarmTexts[n + offset] = upperText;
                    }
                    break;

                case 12:
                case 13:
                    // Node bytes are copied unchanged; block 13 fills positions 128–255.
                    for (int n = 0; n < 128; n++)
                    {
                        nodeConfig[n + offset] = dataArray.data[n];
                    }
                    break;
                case 14:
                case 15:
                    for (int n = 0; n < 8; n++)
                    {
                        // Decoded like the alarm texts, with padding kept, but no upper-case copy
                        // is made.
                        programmableTexts[n + offset] = Encoding.ASCII.GetString(dataArray.data, n * 16, 16);
                    }
                    break;
            }
        }

        /// <summary>
        /// Return a row of 128 data bytes from specified start byte
        /// </summary>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        public byte[] GetDataBytes(byte startIndex)
        {
            // Always 128 bytes long. For a startIndex above 15 no case writes to it, so the caller
            // gets 128 zero bytes.
            byte[] data = new byte[128];
            // Write position for the cases that encode values one by one. The byte-copy cases
            // index data directly instead.
            int pos = 0;
            int offset;

            // Same block-to-offset table as LoadDataBytes, so GetDataBytes(k) encodes exactly the
            // entries that a block with startIndex k would load into.
            switch (startIndex)
            {
                case 0:
                    offset = 0;
                    break;
                case 1:
                    offset = 64;
                    break;
                case 2:
                    offset = 128;
                    break;
                case 3:
                    offset = 192;
                    break;
                case 4:
                    offset = 0;
                    break;
                case 5:
                    offset = 128;
                    break;
                case 6:
                    offset = 256;
                    break;
                case 7:
                    offset = 384;
                    break;
                case 8:
                    offset = 0;
                    break;
                case 9:
                    offset = 32;
                    break;
                case 10:
                    offset = 0;
                    break;
                case 11:
                    offset = 8;
                    break;
                case 12:
                    offset = 0;
                    break;
                case 13:
                    offset = 128;
                    break;
                case 14:
                    offset = 0;
                    break;
                case 15:
                    offset = 8;
                    break;
                default:
                    offset = 0;
                    break;
            }

            switch (startIndex)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    // Encodes 64 limits into bytes 0–127, two bytes each.
                    for (int n = 0; n < 64; n++)
                    {
                        // HostToNetworkOrder on a short, then GetBytes in machine order, puts the
                        // high byte first: 300 becomes 0x01, 0x2C and -200 becomes 0xFF, 0x38.
                        // GetBytes of a short gives two bytes, so pos moves by 2 each time.
                        byte[] temp = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(limits[n + offset]));
                        Buffer.BlockCopy(temp, 0, data, pos, temp.Length);
                        pos += temp.Length;
                    }
                    break;
                case 4:
                case 5:
                case 6:
                case 7:
                    // Flags go out unchanged; block 7 sends positions 384–511.
                    for (int n = 0; n < 128; n++)
                    {
                        data[n] = flags[n+offset];
                    }
                    break;
                case 8:
                case 9:
                    for (int n = 0; n < 32; n++)
                    {
                        // Four bytes per value, high byte first: 256 becomes 0x00, 0x00, 0x01,
                        // 0x00. After 32 values pos reaches 128.
                        byte[] temp = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(longLimits[n + offset]));
                        Buffer.BlockCopy(temp, 0, data, pos, temp.Length);
                        pos += temp.Length;
                    }
                    break;
                case 10:
                case 11:
                    // Eight texts of exactly 16 bytes each, taken from externalAlarmTexts;
                    // alarmTexts is not used here.
                    for (int n = 0; n < 8; n++)
                    {
                        // Every text in the block must be non-null, because Encoding.GetBytes
                        // throws on null and the constructor leaves every entry null. Characters
                        // outside ASCII encode as '?', one byte per character.
                        byte[] temp = Encoding.ASCII.GetBytes(externalAlarmTexts[n + offset]);
                        // A text shorter than 16 bytes is padded with spaces: "FAN" goes out as
                        // FAN followed by 13 spaces.
                        if (temp.Length < 16)
                        {
                            byte[] tempArray = new byte[16];
                            Buffer.BlockCopy(temp, 0, tempArray, 0, temp.Length);
                            for (int i = temp.Length; i < tempArray.Length; i++)
                            {
                                // Stores the space character's byte value, 0x20.
                                tempArray[i] = Convert.ToByte(' ');
                            }
                            temp = tempArray;
                        }
                        // Copies only the first 16 bytes, so a longer text is cut short and never
                        // runs into the next text's slot. An empty text goes out as 16 spaces.
                        Buffer.BlockCopy(temp, 0, data, pos, 16);
                        pos += 16;
                    }
                    break;
                case 12:
                case 13:
                    for (int n = 0; n < 128; n++)
                    {
                        // Node bytes go out unchanged; block 13 sends positions 128–255.
                        data[n] = nodeConfig[n + offset];
                    }
                    break;
                case 14:
                case 15:
                    for (int n = 0; n < 8; n++)
                    {
                        // Encoded under the same rules as the alarm texts: each entry must be
                        // non-null, and each is padded with spaces or cut to 16 bytes.
                        byte[] temp = Encoding.ASCII.GetBytes(programmableTexts[n + offset]);
                        if (temp.Length < 16)
                        {
                            byte[] tempArray = new byte[16];
                            Buffer.BlockCopy(temp, 0, tempArray, 0, temp.Length);
                            for (int i = temp.Length; i < tempArray.Length; i++)
                            {
                                tempArray[i] = Convert.ToByte(' ');
                            }
                            temp = tempArray;
                        }
                        Buffer.BlockCopy(temp, 0, data, pos, 16);
                        pos += 16;
                    }
                    break;
            }

            // A new array is made on each call, so changes to the returned bytes do not affect the
            // stored configuration.
            return data;
        }


    }
}
