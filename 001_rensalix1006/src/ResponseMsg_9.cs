/*
 * Handles the short reply that carries one passwordOK byte. The constructor reads that byte at
 * offset 7 and the parity at offset 8. GetBytes writes it back, sets numberOfBytes to 9 and
 * appends the same mod-256 byte sum the other responses use.
 */
using System;
using System.Text;

namespace rensalix
{   
    public class ResponseMsg_9 : Msg_Head
    {

     
        public Byte passwordOK;        
        public Byte parity;

        public ResponseMsg_9(Byte[] msgBytes)
        {

            // Unlike the other responses, Load receives the whole message rather than a
            // header-only copy.
            this.Load(msgBytes);

            int pos = 7;// start de aici date
         
            this.passwordOK = msgBytes[pos]; pos++; 
            this.parity = msgBytes[pos];                      

        }

        public override Byte[] GetBytes()
        {
            Byte[] newBytes = new Byte[512];

            int pos = 7; // de aici tine datele

            
            newBytes[pos] = this.passwordOK; pos++;             
            
            this.numberOfBytes = (Byte)(pos+1);

            // formez headerul

            Byte[] auxBytes = base.GetBytes();

            System.Buffer.BlockCopy(auxBytes, 0, newBytes, 0, auxBytes.Length);


            // calculez paritatea
            int s=0;

            for (int i=0;i<this.numberOfBytes -1;i++)
            {
                s += newBytes[i];
            }

            this.parity = (byte)(s % 256);

            newBytes[pos] = this.parity;

            return newBytes;
        }


        public ResponseMsg_9 GetCopy()
        {

            return new ResponseMsg_9(this.GetBytes());
        }
    }

}
