namespace Ixvevo.Bridge.Client.Error
{
    public class ErrorParser
    {
        /// <summary>
        /// This bit set is used to indicate error is a service error
        /// </summary>
        public const uint HpServiceErrorCodeBitMask = 0x20000000;
        /// <summary>
        /// This bit set is used to indicate error is a service host error
        /// </summary>
        public const uint HpServiceHostErrorCodeBitMask = 0x60000000;
        /// <summary>
        /// This bit set is used to indicate error is a client error
        /// </summary>
        public const uint HpClientErrorCodeBitMask = 0xA0000000;
        /// <summary>
        /// These 28-bits are set aside for HSA to use
        /// </summary>
        public const uint HsaReservedBitMask = 0xFFFFFFF;
        /// <summary>
        /// Bit mask used to Check Applications Error Codes if they follow the PROT scheme for groupings [Service = 29 bit, ServiceHost = 31 bit, Client = 32 bit]
        /// </summary>
        public const uint ApplicationErrorCodeBitMask = 0x20000000;

        public const int HpHsaSuccess = 0;

        /// <summary>
        /// Only static members; no instances.
        /// </summary>
        private ErrorParser()
        {
        }

        /// <summary>
        /// Checks status code if it is in fact an app status code
        /// </summary>
        /// <param name="status"></param>
        /// <returns>true if status is application status false if status is system status code e.g from HRESULT (repersented in hex)</returns>
        public static bool IsApplicationErrorCode(int status)
        {
            // Bit 29 (0x20000000) is set in all three origin masks (top nibble 2, 6 or A), so any
            // tagged code counts as an application code.
            return ((status != HpHsaSuccess) && ((status & (int)ApplicationErrorCodeBitMask) != 0));
        }

        /// <summary>
        /// Checks status code if it in fact a app status code or System status code
        /// </summary>
        /// <param name="status"></param>
        /// <returns>true is status is system status code, false when application status code</returns>
        public static bool IsSystemErrorCode(int status)
        {
            return ((status != HpHsaSuccess) && ((status & (int)ApplicationErrorCodeBitMask) == HpHsaSuccess));
        }

        /// <summary>
        /// Takes a supplied status code and returns an application client error code for the client side application
        /// </summary>
        /// <param name="status"></param>
        /// <returns>a application error to represent client application error set</returns>
        public static int ClientApplicationErrorCode(int status)
        {
            return ApplicationErrorCode(status, ErrorParser.HpClientErrorCodeBitMask);
        }

        /// <summary>
        /// Takes a supplied status code and returns an application service error code for the server applications
        /// </summary>
        /// <param name="status"></param>
        /// <returns>a application error to represent a service application error host set</returns>
        public static int ServiceApplicationErrorCode(int status)
        {
            return ApplicationErrorCode(status, ErrorParser.HpServiceErrorCodeBitMask);
        }
        /// <summary>
        /// Takes a supplied status code and returns an application service error host code for the service host applications
        /// </summary>
        /// <param name="status"></param>
        /// <returns>a application error to represent a service host application error set</returns>
        public static int ServiceHostApplicationErrorCode(int status)
        {
            return ApplicationErrorCode(status, ErrorParser.HpServiceHostErrorCodeBitMask);
        }

        /// <summary>
        /// Returns the origin of a supplied status code
        /// </summary>
        /// <param name="status"></param>
        /// <returns>origin of status code provided</returns>
        public static ErrorOrigin GetErrorOrigin(int status)
        {
            ErrorOrigin errorOrigin = ErrorOrigin.NoError;
            // int & uint widens both operands to long, and a negative status is sign-extended. For
            // 0xA0000001 the result is 0xA0000000 as a positive long, so it matches the uint case
            // labels.
            long origin = status & 0xF0000000;
            switch (origin)
            {
                case HpServiceErrorCodeBitMask: errorOrigin = ErrorOrigin.Service;
                    break;
                case HpServiceHostErrorCodeBitMask: errorOrigin = ErrorOrigin.ServiceHost;
                    break;
                case HpClientErrorCodeBitMask: errorOrigin = ErrorOrigin.Client;
                    break;
                default:
                    // The top nibble matches no origin. For example, 0x80000001 has bit 29 clear
                    // and is System, 0x30000001 has it set and is Unknown, and 0 stays NoError.
                    if (IsSystemErrorCode(status))
                    {
                        errorOrigin = ErrorOrigin.System;
                    }
                    else if (IsApplicationErrorCode(status))
                    {
                        errorOrigin = ErrorOrigin.Unknown;
                    }
                    break;
            }

            return errorOrigin;
        }

        private static int ApplicationErrorCode(int err, uint mask)
        {
            if (err != ErrorParser.HpHsaSuccess)
            {
                // Keeps the low 28 bits and replaces the top four with the mask. For example, 1
                // becomes 0xA0000001, and an already tagged 0x20000005 is re-tagged as 0xA0000005.
                // The casts wrap without a check.
                return (int)(mask | ((uint)err & ErrorParser.HsaReservedBitMask));
            }
            else
            {
                // Zero is never tagged, so success stays 0 whatever the mask.
                return err;
            }
        }
    }
}
