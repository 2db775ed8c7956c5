/*
 * Extension methods that let the server move client authority over a networked object. Ownership
 * either goes back to the server or goes to the connection of another identity. Both methods do
 * nothing when not running as server.
 */
using UnityEngine.Networking;
using UnityEngine;

public static class NetManagerStaticTools
{
    internal static void SetOwnerServer(this NetworkIdentity curIdentity)
    {
        // Only a server may change authority, and an object with no client owner already belongs
        // to the server.
        if(!NetManager.isServer || curIdentity.clientAuthorityOwner == null) { return; }

        curIdentity.RemoveClientAuthority(curIdentity.clientAuthorityOwner);
    }


    internal static void SetOwner(this NetworkIdentity thisIdentity, UnityEngine.Networking.NetworkIdentity setOwner, bool ifNullSetServer = false)
    {
        // The ifNullSetServer flag lets callers pass a null owner to mean "return authority to the
        // server".
        if(ifNullSetServer && setOwner == null)
        {
            SetOwnerServer(thisIdentity);
            return;
        }

        if(!NetManager.isServer 
                || thisIdentity.clientAuthorityOwner == setOwner.connectionToClient) { return; }

        // AssignClientAuthority refuses an object that already has an owner, so the current owner
        // is released first.
        if(thisIdentity.clientAuthorityOwner != null) 
        {
            thisIdentity.RemoveClientAuthority(thisIdentity.clientAuthorityOwner);
        }

        thisIdentity.AssignClientAuthority(setOwner.connectionToClient);
    }
}
