/*
 * Shared constants: preference keys, the settings file name, chart axis limits, a unit factor,
 * accelerometer timing, the sensor's default address, external links and an update file name.
 */
namespace BearingChecker.Core
{
    public static class Constantes
    {
        public const string PREF_RPM_VALUE = "preferences_rpm_stored_value";
        public const string PREF_REFERENCE_NAME_VALUE = "preferences_reference_name_value";
        public const string PREF_ONBOARDING_VALUE = "preferences_onboarding_value";

        public const string SETTINGS_FILENAME = "settings";
        public const string SETTINGS_EXTENSION = "json";

        public const int CHART_X_AXIS_MINIMUM_VALUE = 0;
        public const int CHART_X_AXIS_MAXIMUM_VALUE = 2000;
        public const int CHART_X_AXIS_STEP_VALUE = 200;
        public const float CHART_X_AXIS_RATIO = 0.625f;
        /// <summary>
        /// Equals 1 / 25.4; BearingCheckerDevice multiplies spectrum values by it unless the unit
        /// is Metric.
        /// </summary>
        public const float MM_TO_INCH = 0.0393700787f;

        public const double ACCELEROMETER_INTERVAL = 0.1;
        /// <summary>
        /// Accelerometer readings per measurement block; BearingCheckerDevice hands a block to
        /// Measurement after every fifth reading.
        /// </summary>
        public const int NB_BLOCK_ACCELEROMETER_INTERVAL = 5;

        /// <summary>
        /// Used by BearingCheckerDevice.HostName when WLS_HOST is unset.
        /// </summary>
        public const string BEARING_ADDRESS = "192.168.1.1";

        public const string PRIVATE_POLICY_URL = "https://www.vendor.example/privacy-policy/";
        public const string WHERE_TO_BUY_URL = "http://vendor.example";
        public const string WARRANTY_REGISTRATION_URL = "http://warranty.example/warranty-registration";
        public const string YOUTUBE_VIDEO_LINK = "https://youtu.be/cpCul1lq4TU";

        public const string UPDATE_FILENAME = "WLS_update_1.40";
    }
}
