/*
 * Runs the client side of the handshake as two send/receive rounds driven by state. It sends an
 * 8-byte timestamp, reads a 32-byte session ID, sends freshly generated keys encrypted under the
 * context's public key, then reads an 8-byte reply holding two 4-byte MAC values to check. A step
 * called in the wrong state throws GSLException.
 */
using System;
using System.IO;

using Garrevik.Handy.Security;
using Garrevik.Handy.Security.Gost;
using Garrevik.Handy.Security.RSA;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Net.GSL
{
	public class ClientHandshaker : Handshaker
	{
		/// <summary>
		/// Plaintext 128-byte block sent in KEYS_EXCHANGE, kept so FINISH can MAC the same bytes.
		/// </summary>
		private byte[] keys;

		public ClientHandshaker() : base()
		{
			
		}

		protected override void doHandshake()
		{
			sendMessages();
			receiveMessages();

			sendMessages();
			receiveMessages();
		}

		private void sendMessages()
		{
			switch (state)
			{
				case CLIENT_HELLO:
				{
					long date = DateTime.Now.Ticks;

					// The tick count is written big-endian: buffer[0] holds the most significant
					// byte, buffer[7] the least.
					byte[] buffer = new byte[8];
					
					buffer[0] =	(byte) (date >> 56);
					buffer[1]=	(byte) (date >> 48);
					buffer[2]=	(byte) (date >> 40);
					buffer[3]=	(byte) (date >> 32);
					buffer[4]=	(byte) (date >> 24);
					buffer[5]=	(byte) (date >> 16);
					buffer[6]=	(byte) (date >>  8);
					buffer[7]=	(byte) date;

					Os.Write(buffer, 0, 8);
					Os.Flush();
					state = SERVER_HELLO;
					break;
				}

				case KEYS_EXCHANGE:
				{
					RndGen rnd = context.getRandomGenerator();

					encKey = new byte[32];
					rnd.nextBytes(encKey);

					decKey = new byte[32];
					rnd.nextBytes(decKey);

					hashKey = new byte[32];
					rnd.nextBytes(hashKey);

					// Layout: session ID at 0, encKey at 32, decKey at 64, hashKey at 96, each 32
					// bytes long.
					keys = new byte[128];
					Array.Copy(this.sessionID, 0, keys, 0,	32);
					Array.Copy(this.encKey,	0, keys,  32,	32);
					Array.Copy(this.decKey,	0, keys,  64,	32);
					Array.Copy(this.hashKey,0, keys,  96,	32);

					byte[] buffer = context.getPublicKey().encrypt(keys);

					this.Os.Write(buffer,0,buffer.Length);
					this.Os.Flush();
					this.state = FINISH;
				
					break;
				}
				default:
					throw new GSLException("Invalid handshake state: " + state);
			}
		}

		private void receiveMessages()
		{
			switch (state)
			{
				case SERVER_HELLO:
				{
					sessionID	= new byte[32];

					int size = 0;
					int count = 0;

					try
					{
						size = 0;

						while(size < 32)
						{
							// Read may return fewer bytes than asked, so the loop resumes at size,
							// and a return of 0 means the stream ended. Since GSLException derives
							// from IOException, the handler below catches it and rethrows it as
							// the inner exception of a new IOException.
							count = Is.Read(sessionID,size,32 - size);
							if (count == 0)
							{
								throw new GSLException("Receive session ID. Expected 32 bytes but received " + size);
							}
							size += count;
						}
					}
					catch(IOException e)
					{
						throw new IOException("SERVER_HELLO: GSL host closed connection.", e);
					}

					state = KEYS_EXCHANGE;		
					break;
				}
				case FINISH:
				{
					byte[] buffer = new byte[8];
					int size = 0;
					int count = 0;

					try
					{
						size = 0;

						while(size < 8)
						{
							count = Is.Read(buffer,size,8 - size);
							if (count == 0)
							{
								throw new GSLException("Receive handshake result. Expected 8 bytes but received " + size);
							}
							size += count;
						}
					}
					catch(IOException e)
					{
						throw new IOException("FINISH: GSL host closed connection. Root cause: " + e);
					}

					Mac mac = CryptoFactory.getInstance().getMacEngine();

					mac.init(this.hashKey);
					// The first MAC, keyed with hashKey, covers keys bytes 0 to 63 (session ID and
					// encKey) and must match reply bytes 0 to 3; the second covers bytes 64 to 127
					// and must match bytes 4 to 7. A mismatch closes the socket before throwing.
					mac.update(this.keys, 0, 64);
					byte[] computedMac = mac.doFinal();

					if(!Utils.equalsBlock(computedMac, 0, buffer, 0, Record.MAC_SIZE))
					{
						socket.Close();
						throw new GSLException("FINISH: Bad MAC1 received");
					}

					mac.update(this.keys, 64, 64);
					computedMac = mac.doFinal();

					if(!Utils.equalsBlock(computedMac, 0, buffer, Record.MAC_SIZE, Record.MAC_SIZE))
					{
						socket.Close();
						throw new GSLException("FINISH: Bad MAC2 received");
					}
					break;
				}
				default:
					throw new GSLException("Invalid handshake state: " + state);
			}
		}
	}
}
