/*
 * Ranks the warnings of a report and returns the highest-scoring ones. The constructor turns each
 * warning's code into a number, drops codes missing from the weight table, and groups the rest by
 * number in warningsDictionary while counting them in warningTotals. GetBestWarnings runs
 * WeightDetermine, which changes each stored weight in place by multiplying it with coefficients
 * for test files, warning level, frequent codes, repeats of one code, shared line numbers and
 * spread-out positions. It then sorts all warnings by the final weight and returns the first count
 * of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix
{
	/// <summary>
	/// Класс для выбора лучших предупреждений из отчета.
	/// </summary>
	class BestWarningsManager
	{
		//int - код, по которому диагностика хранится в Dictionary
		Dictionary<int, List<Warning>> warningsDictionary = new Dictionary<int, List<Warning>>();
		/// <summary>
		/// Counts only the warnings kept by the constructor, so it always equals the total size of
		/// all groups; it is the denominator of the spam share and is at least 1 whenever a group
		/// exists.
		/// </summary>
		private int warningTotals = 0;
		#region Coefficients
		/// <summary>
		/// Every coefficient below is a multiplier applied to a weight; values under 1 push a
		/// warning down the ranking, and firstSameLineCoefficient (1.1) is the only one that raises
		/// it.
		/// </summary>
		private const double testCoefficient = 0.1;
		private const double level3Coefficient = 0.5;
		private const double level2Coefficient = 0.8;
		private const double spamWarningCoefficient = 0.9;
		private const double identicalDiagnosticsCoefficientSecondElement = 0.8;
		private const double identicalDiagnosticsCoefficient = 0.5;
		private const double firstSameLineCoefficient = 1.1;
		private const double sameLineCoefficient = 0.9;
		private const double distanceMultiLineCoefficient = 0.95;
		/// <summary>
		/// A fraction rather than a percent: a code whose group holds at least 10% of all kept
		/// warnings gets spamWarningCoefficient.
		/// </summary>
		private const double acceptableSpamPercent = 0.1;
		#endregion Коэффициенты изменения приоритета самых важных ошибок.

		#region Weights
		/// <summary>
		/// Base weight per parsed diagnostic number, from 5 to 100; a number missing here yields 0
		/// from GetDefaultWeight, and the constructor discards that warning.
		/// </summary>
		private readonly Dictionary<int, int> diagnosticsWeights = new Dictionary<int, int>
		{
		  { 501, 80 },
		  { 502, 85 },
		  { 503, 85 },
		  { 504, 70 },
		  { 505, 95 },
		  { 509, 90 },
		  { 511, 95 },
		  { 512, 40 },
		  { 516, 60 },
		  { 517, 70 },
		  { 518, 50 },
		  { 519, 40 },
		  { 520, 20 },
		  { 522, 30 },
		  { 523, 70 },
		  { 524, 20 },
		  { 527, 50 },
		  { 528, 50 },
		  { 529, 60 },
		  { 530, 60 },
		  { 532, 10 },
		  { 533, 10 },
		  { 534, 10 },
		  { 535, 10 },
		  { 539, 20 },
		  { 540, 60 },
		  { 541, 50 },
		  { 543, 40 },
		  { 544, 40 },
		  { 545, 40 },
		  { 546, 90 },
		  { 547, 10 },
		  { 549, 90 },
		  { 551, 40 },
		  { 554, 95 },
		  { 555, 30 },
		  { 557, 50 },
		  { 559, 60 },
		  { 560, 10 },
		  { 561, 50 },
		  { 562, 60 },
		  { 563, 80 },
		  { 564, 60 },
		  { 565, 20 },
		  { 566, 5 },
		  { 567, 40 },
		  { 568, 35 },
		  { 570, 60 },
		  { 571, 70 },
		  { 572, 20 },
		  { 573, 70 },
		  { 575, 40 },
		  { 576, 50 },
		  { 577, 90 },
		  { 578, 40 },
		  { 579, 30 },
		  { 581, 5 },
		  { 583, 95 },
		  { 585, 70 },
		  { 586, 60 },
		  { 587, 50 },
		  { 590, 65 },
		  { 591, 50 },
		  { 593, 80 },
		  { 594, 70 },
		  { 595, 75 },
		  { 596, 90 },
		  { 597, 100 },
		  { 598, 70 },
		  { 599, 80 },
		  { 601, 20 },
		  { 603, 80 },
		  { 604, 60 },
		  { 606, 60 },
		  { 607, 50 },
		  { 608, 10 },
		  { 609, 50 },
		  { 610, 50 },
		  { 611, 70 },
		  { 612, 60 },
		  { 613, 65 },
		  { 614, 50 },
		  { 615, 5 },
		  { 616, 10 },
		  { 617, 5 },
		  { 618, 80 },
		  { 621, 50 },
		  { 622, 40 },
		  { 623, 30 },
		  { 624, 90 },
		  { 625, 50 },
		  { 626, 50 },
		  { 627, 70 },
		  { 628, 40 },
		  { 629, 60 },
		  { 632, 70 },
		  { 633, 30 },
		  { 635, 30 },
		  { 636, 60 },
		  { 637, 80 },
		  { 638, 50 },
		  { 640, 60 },
		  { 642, 90 },
		  { 643, 70 },
		  { 644, 70 },
		  { 645, 60 },
		  { 646, 60 },
		  { 647, 50 },
		  { 648, 5 },
		  { 649, 90 },
		  { 651, 60 },
		  { 653, 80 },
		  { 654, 70 },
		  { 655, 70 },
		  { 656, 10 },
		  { 657, 5 },
		  { 662, 30 },
		  { 663, 80 },
		  { 664, 80 },
		  { 665, 50 },
		  { 666, 60 },
		  { 667, 40 },
		  { 670, 20 },
		  { 671, 90 },
		  { 672, 75 },
		  { 673, 50 },
		  { 674, 75 },
		  { 675, 65 },
		  { 676, 60 },
		  { 678, 5 },
		  { 679, 65 },
		  { 681, 40 },
		  { 682, 40 },
		  { 683, 40 },
		  { 684, 35 },
		  { 685, 10 },
		  { 686, 60 },
		  { 688, 10 },
		  { 689, 60 },
		  { 691, 15 },
		  { 692, 70 },
		  { 693, 30 },
		  { 695, 70 },
		  { 696, 80 },
		  { 698, 90 },
		  { 699, 75 },
		  { 700, 60 },
		  { 701, 80 },
		  { 702, 100 },
		  { 703, 10 },
		  { 704, 80 },
		  { 705, 80 },
		  { 709, 90 },
		  { 712, 70 },
		  { 713, 80 },
		  { 714, 75 },
		  { 715, 90 },
		  { 716, 70 },
		  { 718, 100 },
		  { 719, 40 },
		  { 721, 60 },
		  { 722, 60 },
		  { 723, 70 },
		  { 724, 30 },
		  { 726, 50 },
		  { 728, 20 },
		  { 729, 5 },
		  { 731, 20 },
		  { 732, 40 },
		  { 733, 40 },
		  { 734, 90 },
		  { 735, 85 },
		  { 737, 60 },
		  { 739, 95 },
		  { 740, 90 },
		  { 741, 80 },
		  { 742, 80 },
		  { 743, 80 },
		  { 744, 70 },
		  { 745, 65 },
		  { 746, 50 },
		  { 749, 30 },
		  { 750, 50 },
		  { 751, 65 },
		  { 754, 80 },
		  { 755, 70 },
		  { 756, 50 },
		  { 757, 90 },
		  { 758, 30 },
		  { 759, 90 },
		  { 760, 40 },
		  { 761, 40 },
		  { 762, 50 },
		  { 763, 20 },
		  { 764, 10 },
		  { 766, 90 },
		  { 767, 75 },
		  { 768, 50 },
		  { 771, 20 },
		  { 772, 90 },
		  { 773, 70 },
		  { 774, 60 },
		  { 776, 50 },
		  { 777, 60 },
		  { 779, 45 },
		  { 780, 40 },
		  { 781, 65 },
		  { 783, 40 },
		  { 784, 50 },
		  { 785, 40 },
		  { 786, 70 },
		  { 787, 60 },
		  { 788, 60 },
		  { 789, 80 },
		  { 790, 90 },
		  { 791, 40 },
		  { 792, 30 },
		  { 794, 80 },
		  { 796, 65 },
		  { 797, 50 },
		  { 799, 50 },
		  { 1001, 60 },
		  { 1003, 50 },
		  { 1004, 65 },
		  { 1006, 70 },
		  { 1007, 60 },
		  { 1008, 40 },
		  { 1009, 15 },
		  { 1010, 80 },
		  { 1012, 40 },
		  { 1013, 60 },
		  { 1015, 60 },
		  { 1016, 10 },
		  { 1017, 60 },
		  { 1020, 50 },
		  { 1022, 20 },
		  { 1023, 70 },
		  { 1025, 70 },
		  { 1026, 10 },
		  { 1028, 60 },
		  { 1029, 70 },
		  { 1030, 70 },
		  { 1031, 80 },
		  { 1032, 30 },
		  { 1036, 60 },
		  { 1038, 40 },
		  { 1040, 50 },
		  { 1044, 40 },
		  { 1045, 70 },
		  { 1046, 60 },
		  { 1047, 60 },
		  { 1048, 70 },
		  { 1049, 60 },
		  { 1050, 40 },
		  { 1051, 5 },
		  { 1052, 50 },
		  { 1053, 50 },
		  { 1054, 10 },
		  { 1055, 50 },
		  { 1056, 90 },
		  { 1058, 70 },
		  { 1059, 60 },
		  { 1060, 60 },
		  { 1063, 90 },
		  { 1064, 85 },
		  { 1065, 10 },
		  { 1066, 50 },
		  { 1067, 50 },
		  { 1070, 40 },
		  { 1071, 50 },
		  { 1072, 80 },
		  { 1073, 70 },
		  { 1075, 60 },
		  { 3001, 85 },
		  { 3002, 10 },
		  { 3003, 75 },
		  { 3004, 80 },
		  { 3005, 55 },
		  { 3006, 90 },
		  { 3007, 80 },
		  { 3008, 30 },
		  { 3009, 15 },
		  { 3010, 70 },
		  { 3011, 30 },
		  { 3012, 60 },
		  { 3013, 30 },
		  { 3014, 30 },
		  { 3015, 30 },
		  { 3016, 30 },
		  { 3017, 5 },
		  { 3018, 60 },
		  { 3019, 85 },
		  { 3020, 35 },
		  { 3021, 50 },
		  { 3022, 20 },
		  { 3023, 70 },
		  { 3025, 80 },
		  { 3026, 90 },
		  { 3027, 80 },
		  { 3028, 50 },
		  { 3029, 5 },
		  { 3030, 30 },
		  { 3032, 30 },
		  { 3033, 80 },
		  { 3034, 70 },
		  { 3035, 70 },
		  { 3036, 70 },
		  { 3037, 50 },
		  { 3038, 50 },
		  { 3040, 90 },
		  { 3041, 50 },
		  { 3042, 50 },
		  { 3043, 85 },
		  { 3044, 30 },
		  { 3045, 30 },
		  { 3048, 30 },
		  { 3050, 80 },
		  { 3052, 20 },
		  { 3053, 60 },
		  { 3054, 70 },
		  { 3055, 15 },
		  { 3056, 30 },
		  { 3057, 40 },
		  { 3058, 60 },
		  { 3060, 20 },
		  { 3061, 40 },
		  { 3062, 20 },
		  { 3063, 10 },
		  { 3064, 20 },
		  { 3065, 85 },
		  { 3066, 40 },
		  { 3067, 65 },
		  { 3068, 12 },
		  { 3069, 65 },
		  { 3070, 75 },
		  { 3071, 90 },
		  { 3072, 40 },
		  { 3073, 50 },
		  { 3074, 20 },
		  { 3075, 15 },
		  { 3076, 70 },
		  { 3077, 30 },
		  { 3078, 50 },
		  { 3079, 75 },
		  { 3080, 60 },
		  { 3081, 50 },
		  { 3082, 30 },
		  { 3083, 20 },
		  { 3084, 90 },
		  { 3087, 30 },
		  { 3088, 5 },
		  { 3089, 80 },
		  { 3091, 5 },
		  { 3092, 60 },
		  { 3093, 10 },
		  { 3095, 75 },
		  { 3098, 75 },
		  { 3100, 5 },
		  { 3102, 90 },
		  { 3105, 65 },
		  { 3106, 30 },
		  { 3107, 35 },
		  { 3108, 5 },
		  { 3109, 5 },
		  { 3110, 50 },
		  { 3112, 70 },
		  { 3113, 5 },
		  { 3114, 70 },
		  { 3115, 5 },
		  { 3116, 30 },
		  { 3117, 5 },
		  { 3118, 25 },
		  { 3120, 35 },
		  { 3121, 60 },
		  { 3122, 80 },
		  { 3123, 70 },
		  { 3124, 80 },
		  { 3125, 75 },
		  { 3126, 30 },
		  { 3127, 40 },
		  { 3128, 30 },
		  { 3129, 30 },
		  { 3130, 70 },
		  { 3131, 60 },
		  { 3132, 10 },
		  { 3133, 80 },
		  { 3134, 30 },
		  { 3135, 30 },
		  { 3136, 40 },
		  { 3137, 40 },
		  { 3138, 40 },
		  { 3139, 20 },
		  { 3140, 35 },
		  { 3141, 60 },
		  { 3142, 25 },
		  { 3143, 55 },
		  { 3145, 70 },
		  { 3146, 30 },
		  { 3147, 65 },
		  { 3148, 40 },
		  { 3149, 20 },
		  { 3150, 30 },
		  { 3151, 40 },
		  { 3152, 40 },
		  { 3153, 85 },
		  { 3154, 90 },
		  { 3156, 65 },
		  { 3157, 60 },
		  { 3158, 60 },
		  { 3159, 20 },
		  { 3160, 40 },
		  { 3161, 30 },
		  { 3162, 15 },
		  { 3165, 70 },
		  { 3166, 5 },
		  { 3168, 40 },
		  { 3169, 15 },
		  { 3170, 90 },
		  { 3171, 15 },
		  { 3172, 60 },
		  { 3173, 20 },
		  { 3174, 60 },
		  { 3175, 60 },
		  { 3176, 50 },
		  { 3177, 90 },
		  { 6001, 80 },
		  { 6002, 20 },
		  { 6003, 90 },
		  { 6004, 90 },
		  { 6005, 80 },
		  { 6006, 90 },
		  { 6007, 40 },
		  { 6008, 50 },
		  { 6009, 50 },
		  { 6010, 60 },
		  { 6011, 95 },
		  { 6012, 95 },
		  { 6013, 70 },
		  { 6014, 40 },
		  { 6016, 70 },
		  { 6017, 50 },
		  { 6018, 50 },
		  { 6019, 60 },
		  { 6020, 70 },
		  { 6021, 40 },
		  { 6022, 5 },
		  { 6023, 20 },
		  { 6024, 80 },
		  { 6025, 90 },
		  { 6026, 50 },
		  { 6027, 10 },
		  { 6029, 20 },
		  { 6031, 50 },
		  { 6032, 30 },
		  { 6033, 100 },
		  { 6034, 50 },
		  { 6037, 50 },
		  { 6039, 60 },
		  { 6040, 80 },
		  { 6041, 40 },
		  { 6043, 60 },
		  { 6045, 60 },
		  { 6046, 85 },
		  { 6047, 75 },
		  { 6050, 60 },
		  { 6051, 20 },
		  { 6057, 65 },
		  { 6058, 50 },
		  { 6059, 50 },
		  { 6060, 75 },
		  { 6062, 60 },
		  { 6063, 90 },
		  { 6072, 30 },
		  { 6074, 80 },
		  { 6077, 80 },
		  { 6078, 90 },
		  { 6079, 65 },
		  { 6080, 5 },
		  { 6082, 60 },
		  { 6084, 30 },
		  { 6085, 60 },
		  { 6086, 75 },
		  { 6089, 40 },
		  { 6094, 60 },
		  { 6100, 5 },
		  { 6101, 90 },
		  { 6105, 60 }
		};
		#endregion Веса предупреждений по умолчанию.

		#region Test file names
		/// <summary>
		/// Matched as substrings against the lowercased file name, so entries must stay lowercase
		/// to match at all.
		/// </summary>
		private readonly List<string> TestAttributes = new List<string>
		{
			"test",
			"fact",
			"theory"
		};
		#endregion Названия файлов тестов для тестовых проектов.
		
		/// <summary>
		/// Pairs a report entry with a mutable score; the score starts as the table weight and
		/// every adjustment step overwrites it.
		/// </summary>
		class Warning
		{
			public ErrorInfo Info;
			public double Weight;
			public Warning(ErrorInfo info, double weight)
			{
				this.Info = info;
				this.Weight = weight;
			}
		}

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="allWarnings">Предупреждения из отчета.</param>
		public BestWarningsManager(List<ErrorInfo> allWarnings)
		{
			// With no input the groups stay empty, and GetBestWarnings then returns an empty list.
			if (allWarnings == null)
				return;

			//Добавляем в словарь для дальнейшей обработки
			foreach (var item in allWarnings)
			{
				// Unparsable or blank codes come back as -1 and are skipped before the weight
				// lookup.
				int diagnosticNumber = ConvertErrorCode(item.ErrorCode);
				if (diagnosticNumber == -1)
					continue;
				// A zero weight means the number is not in the table, so such warnings never enter
				// the groups or the total.
				int defaultPriority = GetDefaultWeight(diagnosticNumber);
				if (defaultPriority == 0)
					continue;
				if (warningsDictionary.ContainsKey(diagnosticNumber))
					warningsDictionary[diagnosticNumber].Add(new Warning(item, defaultPriority));
				else
					warningsDictionary.Add(diagnosticNumber, new List<Warning> { new Warning(item, defaultPriority) });
				// Counted only after the warning is stored, so skipped entries do not dilute the
				// spam share.
				warningTotals++;
			}
		}

		/// <summary>
		/// Метод, возвращающий список самых приоритетных ошибок.
		/// </summary>
		/// <param name="count">Количество предупреждений.</param>
		/// <returns>Список самых приоритетных ошибок.</returns>
		public List<ErrorInfo> GetBestWarnings(int count = 10)
		{
			// Returning early also keeps the spam step from dividing by a zero warningTotals.
			if (warningsDictionary.Count == 0)
				return new List<ErrorInfo>();
			// The adjustments change the weights stored in the Warning objects themselves, so the
			// sort below sees their results.
			WeightDetermine();
			var numberOfAllWarnings =
				warningsDictionary.SelectMany(e => e.Value).ToList();
			// Take returns every warning when count exceeds the total and an empty list when count
			// is zero or negative.
			return (numberOfAllWarnings.OrderByDescending(e => e.Weight)
				.Select(e => e.Info)
				.Take(count)).ToList();
		}

		#region Weight Method
		private void ChangeWeightTestWarnings(Warning warning)
		{
			string fileName = warning.Info.FileName.ToLower();
			foreach (var testAttribute in TestAttributes)
			{
				// The first matching substring applies the 0.1 factor once and returns, so a name
				// containing both "test" and "fact" is not reduced twice; for example, a weight of
				// 80 becomes 8.
				if (fileName.Contains(testAttribute))
				{
					warning.Weight = warning.Weight * testCoefficient;
					return;
				}
			}
		}

		private void ChangeWeightByLevelDiagnostic(Warning warning)
		{
			// Level 3 halves the weight and level 2 multiplies it by 0.8, so 80 becomes 40 or 64;
			// any other level keeps it.
			if (warning.Info.Level == (uint)3)
				warning.Weight = warning.Weight * level3Coefficient;
			if (warning.Info.Level == (uint)2)
				warning.Weight = warning.Weight * level2Coefficient;
		}

		/// <summary>
		/// Метод, изменяющий вес множества диагностик одного типа,
		/// если они занимают на странице отчета слишком много места.
		/// </summary>
		private void ChangeWeightSpamDiagnostic()
		{
			foreach (var item in warningsDictionary.Values)
			{
				// Share of this code among all kept warnings; for example, 3 of 20 gives 0.15,
				// which reaches the 0.1 limit, so all three weights are multiplied by 0.9.
				double total = (double)item.Count / warningTotals;
				if (total >= acceptableSpamPercent)
					foreach (var value in item)
						value.Weight = value.Weight * spamWarningCoefficient;
			}
		}

		private void ChangeWeightIdenticalDiagnostics()
		{
			foreach (var item in warningsDictionary.Values)
			{
				if (item.Count > 1)
				{
					// Sorted by the weights left by the earlier steps, so the highest warning of
					// this code keeps its weight untouched.
					var identicalDiagnostics = item.OrderByDescending(e => e.Weight).ToList();
					// The second warning is scaled by 0.8 and every later one by 0.5; for a group
					// of 60, 60, 60 the result is 60, 48, 30.
					identicalDiagnostics[1].Weight = identicalDiagnostics[1].Weight * identicalDiagnosticsCoefficientSecondElement;
					if (identicalDiagnostics.Count > 2)
					{
						for (int i = 2; i < identicalDiagnostics.Count; i++)
						{
							identicalDiagnostics[i].Weight = identicalDiagnostics[i].Weight * identicalDiagnosticsCoefficient;
						}
					}
				}
			}
		}

		private void ChangeWeightSameLineWarnings()
		{
			// Keyed by line number alone, so warnings from different files that share a line
			// number fall into one group.
			var warningDictionaryByLine = new Dictionary<int, List<Warning>>();
			foreach (var item in warningsDictionary.Values)
			{
				foreach (var value in item)
				{
					if (warningDictionaryByLine.ContainsKey(value.Info.LineNumber))
						warningDictionaryByLine[value.Info.LineNumber].Add(value);
					else
						warningDictionaryByLine.Add(value.Info.LineNumber, new List<Warning> { value });
				}
			}
			foreach (var item in warningDictionaryByLine.Values)
			{
				if (item.Count > 1)
				{
					// The heaviest warning on a line gains 10% and each other one loses 10%; for
					// example, 50 and 40 become 55 and 36. Ties keep their order in the group list
					// because OrderByDescending is stable.
					var warningsOnOneLine = item.OrderByDescending(e => e.Weight).ToList();
					warningsOnOneLine[0].Weight = warningsOnOneLine[0].Weight * firstSameLineCoefficient;
					for (int i = 1; i < warningsOnOneLine.Count; i++)
						warningsOnOneLine[i].Weight = warningsOnOneLine[i].Weight * sameLineCoefficient;
				}
			}
		}

		private void ChangeWeightMultiLineWarnings()
		{
			foreach (var item in warningsDictionary.Values)
			{
				foreach (var value in item)
				{
					var linesPositions = value.Info.Positions;
					// Only warnings with two or more positions are checked; a single position
					// keeps the weight.
					if (linesPositions.Count > 1)
					{
						// After sorting by path and then by line, the first and last entries
						// differ in path exactly when the positions span more than one file.
						var orderLinesPositions = linesPositions.OrderBy(e => e.FilePath)
				   .ThenBy(e => e.LineNumber).ToList();
						// Positions in different files get the 0.95 factor once, and continue
						// skips the line-distance check.
						if (!orderLinesPositions[0].FilePath.Equals(orderLinesPositions[orderLinesPositions.Count - 1].FilePath))
						{
							value.Weight = value.Weight * distanceMultiLineCoefficient;
							continue;
						}
						int diff = orderLinesPositions[orderLinesPositions.Count - 1].LineNumber - orderLinesPositions[0].LineNumber;
						if (Math.Abs(diff) > 15)
							value.Weight = value.Weight * distanceMultiLineCoefficient;
					}
				}
			}
		}

		#endregion Методы рассчитывающие и изменяющие вес сообщений.

		#region Utils methods
		private int ConvertErrorCode(string errorCode)
		{
			// The -1 sentinel can never match a table key, since all keys are positive.
			if (String.IsNullOrWhiteSpace(errorCode))
				return -1;
			// The first character is dropped as a prefix; for example, " Q3001 " becomes "3001"
			// and yields 3001, while a one-character code leaves an empty string that fails to
			// parse.
			string numberStr = errorCode.Trim().Substring(1);
			int number;
			if (!int.TryParse(numberStr, out number))
				return -1;
			return number;
		}

		private int GetDefaultWeight(int diagnosticNumber)
		{
			// TryGetValue already sets answer to 0 on a miss; the explicit return keeps 0 as the
			// signal for an unknown code.
			int answer = 0;
			if (!diagnosticsWeights.TryGetValue(diagnosticNumber, out answer))
				return 0;
			return answer;
		}

		/// <summary>
		/// Метод, изменяющий вес диагностических сообщений в соответствии с заданными критериями.
		/// </summary>
		private void WeightDetermine()
		{
			// Test-file and level factors come first because they depend only on each warning
			// itself, and the later ranking steps sort by the weights they produce.
			foreach (var typeOfDiagnostics in warningsDictionary.Values)
			{
				foreach (var warning in typeOfDiagnostics)
				{
					ChangeWeightTestWarnings(warning);
					ChangeWeightByLevelDiagnostic(warning);
				}
			}
			// Depends only on group sizes, so its position in the sequence does not change which
			// warnings it scales.
			ChangeWeightSpamDiagnostic();
			// Must run after the per-warning factors, because which warning of a code keeps its
			// full weight depends on the order of the current weights.
			ChangeWeightIdenticalDiagnostics();
			// Runs on weights already reduced for repeated codes, so the 1.1 boost goes to
			// whichever warning on the line is heaviest at this point.
			ChangeWeightSameLineWarnings();
			// Position spread is checked last; its 0.95 factor does not depend on any weight, so
			// this step needs no particular place in the sequence.
			ChangeWeightMultiLineWarnings();
		}
		#endregion Вспомогательные методы.
	}
}
