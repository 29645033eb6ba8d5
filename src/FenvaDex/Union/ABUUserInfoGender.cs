/*
 * Gender values passed as user info: female 0, male 1.
 */
namespace FenvaDex.Union
{
    public enum ABUUserInfoGender
    {
        ABUUserInfoGenderFemale = 0,//Female
        ABUUserInfoGenderMale = 1//Male
    }
}
