/*
 * Contract for listing points of sale, either as the raw response or as a plain list, and for
 * creating one by name.
 */
using Clients.ZendeNix.Models;
using RestSharp;
using System.Collections.Generic;

namespace Clients.ZendeNix.Pos
{
    public interface IPosClient
    {
        List<PosData> GetPosList();
        RestResponse<List<PosData>> GetPos();
        PosData CreatePost(string posName);
    }
}
