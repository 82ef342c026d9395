/*
 * The tests reach the key store and key generators, which are internal to the library.
 */
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("GarrevikHandy.Tests")]
