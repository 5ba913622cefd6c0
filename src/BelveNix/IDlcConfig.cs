using UnityEngine;
using UnityEngine.Serialization;

namespace BelveNix
{
}
