/*
 * Carries the new Uri for an address-change event; the parameterless constructor leaves
 * NewAddrress null.
 */
using System;

namespace Galdelin.Kiosk.Integration.Api.Event
{
   public class AddressChengedEventArgs : EventArgs
   {
       public Uri NewAddrress { get; private set; }

       public AddressChengedEventArgs()
       {
       }

       public AddressChengedEventArgs(Uri newAddrress)
       {
           NewAddrress = newAddrress;
       }
   }
}
