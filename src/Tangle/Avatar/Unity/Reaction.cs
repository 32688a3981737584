/*
 * Names the reactions and statuses; reaction names double as animator trigger names and are what
 * SetReactionState parses.
 */
namespace Tangle.Avatar.Unity
{
     public enum Reaction
     {
         Neutral = 0,
         Stoked = 1,
         Surprised = 2,
         Confused = 3,
         Laugh = 4,
         Wink = 5,
         HeartEyes = 6,
         StarEyes = 7,
         Sad = 8,
         Blink = 9,
         ConfettiBurst = 10
     }

     public enum Status
     {
         None = 0,
         Music = 1,
         Focused = 2,
         Open = 3
     }
}
