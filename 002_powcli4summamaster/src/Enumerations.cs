/*
 * Fixes the int value of each tool result and each option slot, so a result can serve as the exit
 * code and a slot as an array index.
 */
namespace powcli
{
    // Error levels returned by the tool (see MyHelp)
    internal enum enErrorLevel : int
    {
        operation_complete = 0,
        incompatible_controller_type = 1,
        no_options_specified = 2,
        unrecognized_option = 3,
        unrecognized_option_combination = 4,
        invalid_remote_endpoint = 5,
        create_and_save_pcgfile_failed = 6,
        remote_site_config_data_collect_failed = 7,
        connecting_to_remote_site_failed = 8,
        invalid_pcgfile_path = 9,
        invalid_pcgfile_name = 10,
        could_not_create_pcgfile = 11,
        could_not_connect_to_remote_endpoint = 12,
        invalid_password = 13,
        no_response_from_remote_site = 14,
        could_not_establish_exclusive_connection = 15,
        collecting_remote_site_info_data_failed = 16,
        could_not_finish_exclusive_connection = 17,
        collecting_config_data_array_failed = 18,
        invalid_pcgfile = 19,
        transmit_configuration_failed = 20,
        /// <summary>
        /// Values jump from 20 to 100, which keeps 100 and 101 apart from the operation results 0
        /// to 20.
        /// </summary>
        library_file_not_found = 100,
        unexpected_exception = 101
    }

    // Places of the options in the parsed argument array
    internal enum enIndex : int
    {
        ipep = 0,
        /// <summary>
        /// help shares slot 0 with ipep, so both are read from the first entry of the parsed array.
        /// </summary>
        help = 0,
        password = 1,
        pcgFileName = 2,
        suppressProgressReport = 3
    }
}
