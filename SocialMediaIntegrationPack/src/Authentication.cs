/*
 * Builds LinqToTwitter authorizers from consumer credentials that are stored only in encrypted
 * form and decrypted when needed. There are two paths. AuthenticateViaPin runs the interactive PIN
 * exchange, opening the authorization page and asking the caller's delegate for the PIN.
 * Authenticate fills a single-user authorizer from saved, encrypted access tokens. Encrypt and
 * Decrypt share one TripleDES setup keyed from KEY. Every value given to Decrypt, including the
 * consumer constants and the access tokens, must therefore come from Encrypt with the same KEY and
 * hashing setting.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using LinqToTwitter;
using System.Windows.Forms;
using System.Diagnostics;

namespace SocialMediaIntegrationPack
{
    /// <summary>
    /// Provides twitter's side authorization procedures.
    /// </summary>
    public static class Authentication
    {
        /// <summary>
        /// Represents a callback method which prompts the PIN code to enter.
        /// </summary>
        /// <param name="dialogueForm">Dialog Form which allows to show prompt to a user.</param>
        /// <returns>PIN code provided by a user.</returns>
        public delegate string GetPinCode(Form dialogueForm);

        /// <summary>
        /// Authentication result types.
        /// </summary>
        public enum Result
        {
            /// <summary>
            /// Authentication was successful.
            /// </summary>
            Successful,
            /// <summary>
            /// User was not authorized.
            /// </summary>
            Unauthorized,
            /// <summary>
            /// User canceled the operation.
            /// </summary>
            UserCancelled,
            /// <summary>
            /// Twitter server could not be reached.
            /// </summary>
            DestinationUnreachable   
        }

        //Key, which is used for symmetrical encryption and decryption
        private const string KEY = "YOUR_ENCRYPTION_KEY";
        //Determines if hashing needs to be performed before symmetrical encryption and decryption
        private const bool USE_HASHING = true;
        //Encrypted twitter-related consumer key, which allows specific application access twitter API.
        //This is Encrypt("YOUR_CONSUMER_KEY"): a deployer puts the encryption of their own key here.
        private const string CONSUMER_KEY = @"/JXtf1/DXUwRRn8Ecbyg0cC77vo8srTH";
        //Encrypted twitter-related consumer key secret: Encrypt("YOUR_CONSUMER_SECRET").
        private const string CONSUMER_SECRET = @"/JVsv8/JKNrE4dlLvHpudzCklP5E5hz5";
        
        //Decrypted consumer key property
        private static string ConsumerKey
        {
            // Decrypts on every read and caches nothing, so each access hashes the key again and
            // runs TripleDES again.
            get { return Decrypt(CONSUMER_KEY); }
        }

        //Decrypted consumer key secret property
        private static string ConsumerSecret
        {
            get { return Decrypt(CONSUMER_SECRET); }
        }

        /// <summary>
        /// Authenticates the user using PIN code from URL.
        /// </summary>
        /// <param name="getPinCode">The callback for prompting user to enter PIN code</param>
        /// <returns>Twitter Authorizer</returns>
        /// <param name="dialogueForm">Dialog Form which will be used to prompt user to enter PIN code.</param>
        public static ITwitterAuthorizer AuthenticateViaPin(GetPinCode getPinCode, Form dialogueForm)
        {
            // The still-encrypted constants are passed here because PinAuthorizeGetsAccessToken
            // decrypts its key arguments itself; passing ConsumerKey would make it decrypt an
            // already decrypted value.
            PinAuthorizer pinAuthorizer = PinAuthorizeGetsAccessToken(CONSUMER_KEY, CONSUMER_SECRET, getPinCode, dialogueForm);
            // Null covers any exception during the PIN flow, and also an authorizer that finished
            // without being authorized, so callers need only one null check.
            return pinAuthorizer != null && pinAuthorizer.IsAuthorized ? pinAuthorizer : null;
        }

        /// <summary>
        /// Authenticates the user using access token and access token secret.
        /// </summary>
        /// <param name="accessToken">The encrypted access token.</param>
        /// <param name="accessTokenSecret">The encrypted access token secret.</param>
        /// <returns>Twitter Authorizer</returns>
        public static ITwitterAuthorizer Authenticate(string accessToken, string accessTokenSecret)
        {
            // Only builds the authorizer from decrypted values and doesn't check that the tokens
            // work. Decrypt throws on null or non-Base64 input, so bad stored tokens surface as an
            // exception from here rather than a null result. The secret argument goes into
            // AccessToken and the token into OAuthToken.
            var singleUserAuthorizer = new SingleUserAuthorizer
            {
                Credentials = new InMemoryCredentials
                {
                    ConsumerKey = ConsumerKey,
                    ConsumerSecret = ConsumerSecret,
                    OAuthToken = Decrypt(accessToken),
                    AccessToken = Decrypt(accessTokenSecret),
                }
            };

            return singleUserAuthorizer;
        }

        /// <summary>
        /// PINs the authorize gets access token.
        /// </summary>
        /// <param name="consumerKey">The consumer key.</param>
        /// <param name="consumerSecret">The consumer secret.</param>
        /// <param name="getPinCode">The callback for prompting user to enter PIN code</param>
        /// <param name="dialogueForm">Dialog Form which will be used to prompt user to enter PIN code.</param>
        /// <returns></returns>
        public static PinAuthorizer PinAuthorizeGetsAccessToken(string consumerKey, string consumerSecret, GetPinCode getPinCode, Form dialogueForm)
        {
            PinAuthorizer auth;

            try
            {
                // The consumer values are decrypted inside the try, so bad ciphertext ends as a
                // null return, the same as a failed authorization. GoToTwitterAuthorization hands
                // the page link to Process.Start, which opens it with the shell's default handler.
                // GetPin calls the caller's delegate with dialogueForm bound in.
                auth = new PinAuthorizer
                {
                    Credentials = new InMemoryCredentials
                    {
                        ConsumerKey = Decrypt(consumerKey),
                        ConsumerSecret = Decrypt(consumerSecret)
                    },
                    UseCompression = true,
                    GoToTwitterAuthorization = 
                        (pageLink => Process.Start(pageLink)),
                    GetPin = () => getPinCode(dialogueForm)
                };
                
                // Runs the PIN exchange, which uses the two callbacks set above; any exception
                // from it or from the callbacks is turned into a null return below.
                auth.Authorize();
            }
            catch (Exception)
            {
                // Every exception type is swallowed, so the caller sees only null and gets no
                // detail on why authorization failed.
                return null;
            }
            
            // Authorize may return without throwing and still leave the authorizer unauthorized;
            // AuthenticateViaPin checks IsAuthorized for that case.
            return auth;
        }

        /// <summary>
        /// Encrypts string using symmetrical encryption.
        /// </summary>
        /// <param name="toEncrypt">The string, which needs to be encrypted.</param>
        /// <returns>The encrypted string.</returns>
        public static string Encrypt(string toEncrypt)
        {
            byte[] keyArray;
            byte[] toEncryptArray = Encoding.UTF8.GetBytes(toEncrypt);

            // USE_HASHING is a constant, so only one branch is ever live. With hashing, the
            // 16-byte MD5 digest of KEY's UTF-8 bytes becomes the key, a size TripleDES accepts.
            if (USE_HASHING)
            {
                var hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(Encoding.UTF8.GetBytes(KEY));
                hashmd5.Clear();
            }
            else
            {
                // Without hashing, KEY's UTF-8 bytes are used directly, which only works if they
                // are exactly 16 or 24 bytes long; other lengths make the Key setter throw.
                keyArray = Encoding.UTF8.GetBytes(KEY);
            }

            // ECB mode uses no IV, so none is stored with the ciphertext and Decrypt can rebuild
            // the transform from the key alone. PKCS7 pads to the 8-byte block: a 17-byte input
            // becomes 24 bytes and then 32 Base64 characters.
            var tdes = new TripleDESCryptoServiceProvider
            {
                Key = keyArray,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };

            ICryptoTransform cTransform = tdes.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0,
                                                                toEncryptArray.Length);
            tdes.Clear();
            // Base64 makes the cipher bytes storable as text; Decrypt reverses this step first.
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        /// <summary>
        /// Decrypts string using symmetrical encryption.
        /// </summary>
        /// <param name="cipherString">The string, which needs to be decrypted.</param>
        /// <returns>The decrypted string.</returns>
        public static string Decrypt(string cipherString)
        {
            byte[] keyArray;
            // Despite its name, this array holds the cipher bytes. It throws FormatException for
            // text that isn't Base64 and ArgumentNullException for null.
            byte[] toEncryptArray = Convert.FromBase64String(cipherString);

            // The key derivation must match Encrypt exactly. Changing KEY or USE_HASHING makes
            // every stored value unreadable, including CONSUMER_KEY, CONSUMER_SECRET and saved
            // access tokens.
            if (USE_HASHING)
            {
                var hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(Encoding.UTF8.GetBytes(KEY));
                hashmd5.Clear();
            }
            else
            {
                keyArray = Encoding.UTF8.GetBytes(KEY);
            }

            var tdes = new TripleDESCryptoServiceProvider
            {
                Key = keyArray,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };

            ICryptoTransform cTransform = tdes.CreateDecryptor();
            // PKCS7 padding is checked and removed here, so a wrong key or corrupted input usually
            // throws a CryptographicException rather than returning garbage.
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0,
                                                                toEncryptArray.Length);
            tdes.Clear();
            // UTF-8 decoding is the inverse of the encoding Encrypt applies to its input.
            return Encoding.UTF8.GetString(resultArray);
        }
    }
}
