/*
 * The tests and the client's crypto module (key generation) reach the key store and key generators,
 * which are internal to the library.
 */
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("GarrevikHandy.Tests")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("GarrevikHandyClient")]
