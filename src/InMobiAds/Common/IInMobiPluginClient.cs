/*
 * Defines the contract for the ad plugin's global setup. Init takes the account id; the remaining
 * methods pass user targeting details such as age, location, gender, education, income and
 * interests. Most values are strings; age, year of birth and income are ints.
 */
using UnityEngine;

using InMobiAds.Api;

namespace InMobiAds.Common
{
	interface IInMobiPluginClient {

		void Init (string accountId);

		void SetLogLevel (string logLevel);

		void SetAge (int age);

		void SetAgeGroup (string ageGroup);

		void SetAreaCode (string areaCode);

		void SetPostalCode (string postalCode);

		void SetLocationWithCityStateCountry (string city, string state, string country);

		void SetYearOfBirth (int yearOfBirth);

		void SetGender (string gender);

		void SetEducation (string education);

		void SetEthnicity (string ethnicity);

		void SetLanguage (string language);

		void SetIncome (int income);

		void SetHouseHoldIncome (string incomeLevel);

		void SetInterests (string interests);

		void SetNationality (string nationality);

	}
}
