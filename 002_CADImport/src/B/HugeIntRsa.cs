using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;

namespace B
{
	// Summary description for BigNumber.
	internal class HugeIntRsa
	{
		// Max length of key = 2048 bits or 256 byte or 512 symbol in hex notation.
		// Maximum key bit strength = 2048.
		private const uint DWORD_MASK = 0xFFFFFFFF;
		private const uint DWORD_BITS = 32;
		/// <summary>
		/// This limit is compared with bitLen in GenHugeInt and GetSimpleNumber, and with the
		/// length of a binary string in ShlHugeInt, so in practice it bounds a count of bits.
		/// </summary>
		public const uint MAX_KEY_LENGTH = 512;	//2048 bits in hex = 512
		/// <summary>
		/// Every number is a fixed array of 64 little-endian 32-bit words, and index 0 holds the
		/// lowest word.
		/// </summary>
		public const uint MAX_ARRAY_INDEX = 64; // = 2048/32
		private const uint DWORD_BYTES = 4;
		/// <summary>
		/// Shared by all instances; NextHexDigit draws every random digit from it.
		/// </summary>
		private static readonly RandomNumberGenerator rng = new RNGCryptoServiceProvider();
		/// <summary>
		/// GetSimpleNumber clears this flag on entry and leaves its search loop as soon as the flag
		/// becomes true, so the search can be cancelled from outside.
		/// </summary>
		public bool terminate;
        //---------------------------------------------------------------
        // Function CheckDivisors (value, divisors) divides value by each number contained in divisors,
		// returns true if none of them divides value without remainder.
		//---------------------------------------------------------------
		private bool CheckDivisors(uint [] value, ArrayList  divisors )
		{
			uint[] remainder= new uint[MAX_ARRAY_INDEX];
			uint divisor;
			bool result = true;
			// Check that array divisors is valid ( not null )
			if (divisors==null)
			{   // return true if divisors is null;
				// With no divisor list there is no trial division, and the candidate goes straight
				// to the probabilistic test.
				return result;
			}

			//Go throught array of checking numbers
			for (int index=0;index < divisors.Count ;index++)
			{
				// convert value by index from array values
				divisor=System.Convert.ToUInt32(divisors[index]);

				// Use function ShortDiv (divide value by divisor).
				DivByShort(value,divisor, out remainder);

				// if rest of division equal 0, exit function with false
				result = remainder[0] != 0;
				// Stops at the first divisor that leaves no remainder. A zero divisor in the list
				// makes ShortDiv throw.
				if(!result)
				    {break;}
			}
			// if we doesn't have any wrong values from array divisors , result = true
			return result;
		}

        private uint[] DivByShort(uint [] value, uint divisor, out uint[] remainder )
		{
			return ShortDiv(value,divisor,out remainder);
		}
        //-----------------------------------------------------------------
        // Short division. Return value / divisor, @param divisor - short number, @param remainder - value mod divisor
        //-----------------------------------------------------------------
        private uint[] ShortDiv(uint [] value, uint divisor, out uint[] remainder )
		{

			if (divisor==0)
			{
				throw new  Exception ("ShortDiv: division by zero");
			}

			// Division starts at the highest non-zero word. A zero value gives index 0, so only
			// word 0 is processed.
			int maxIndex = GetMaxIndex(value);

			long rest = 0;
			uint[] quotient = new uint[MAX_ARRAY_INDEX];
			for (int n = maxIndex; n >= 0; n--)
			{
				// The running remainder becomes the high half and the next word the low half.
				// Example: words [0, 1] divided by 3 gives rest 1 after word 1, then 2^32 =
				// 4294967296, which yields quotient word 1431655765 and rest 1.
				rest = MakeLong(value[n], rest);
				quotient[n] = LoDword(rest / divisor);
				rest=rest % divisor;
			}
			remainder = new uint[MAX_ARRAY_INDEX];
			// The remainder is below the divisor, so it always fits in word 0.
			remainder[0] = LoDword(rest);
			return quotient;
		}

        /// <summary>
        /// low is a 32-bit word and high the running remainder. MakeLong(7, 1) = 0x100000007.
        /// </summary>
        private long MakeLong(long low, long high)
		{
			return (low | (high <<32));
		}

        private bool IsProbablePrime(uint [] value)
		{
			uint[] valueMinusOne;			
			int witnessValue=0;
			int iteration=0;
			uint[] witness=new uint[MAX_ARRAY_INDEX];
			uint[] power=new uint[MAX_ARRAY_INDEX];
			uint[] oddPart;
			bool result=true;

			// Sets the low bit in the caller's array itself, not in a copy, so an even candidate
			// passed in becomes odd.
			if((value[0] & 0x00000001) == 0)	// even number
            {
				value[0] = value[0] | 0x00000001;	// make it odd
            }

			valueMinusOne=(uint[])value.Clone();
			valueMinusOne=DecHugeInt(valueMinusOne,1);
			// Next(30) returns 0..29, so the witness base falls in 2..31.
			witnessValue=new Random(DateTime.Now.Millisecond).Next(30)+2+witnessValue;			

            if(IsLowDwordZero(value))
            {
				while(value[0] <= witnessValue)
                {
					witnessValue--;
                }
            }

			// Goes through hex to build a full 64-word number. Witness 31 becomes "1F".
			witness=HexToHugeInt(IntToHex(witnessValue,2));

			// Fermat check: if witness^(n-1) mod n is not 1, the candidate is composite.
			power=ModPow(witness, valueMinusOne, value);
			if (CompareWithShort(power,1)!=0)
			{
			    return false;
			}
			oddPart=(uint[])value.Clone();
			DecHugeInt(oddPart,1);
			do  // divide num-1 into 2 -> result must be odd
			{
				oddPart=ShrHugeInt(oddPart,1);
				if (oddPart.Length==0)
				{
					return false;
				}
			} while ((oddPart[0] & 0x00000001)==1);
			
			power=ModPow(witness,oddPart,value);


			if (CompareWithShort(power,1)!=0)
			{
				iteration=1;
				do
				{
					// Squares repeatedly until the power reaches 1 or n-1, giving up after 1000
					// squarings.
					if ((CompareWithShort(power,1)==0)||(Compare(power,valueMinusOne)==0))
					{
						break;
					}
					power=MulHugeInt(power,power);
					power=Mod(power,value);
					iteration++;
				}
				while (iteration<=1000); // deeply check
				if (iteration > 1000)
				{
					return false;
				}
			}
			if (CompareWithShort(power,1)==0)
			{
				return false;
			}
			return result;
		}
		//------------------------------------------------------
		// besides Module requirements divisor must be in range 1<num<Module-1.
        // We select random divisor in diaposone 2<=num<32
		//------------------------------------------------------

        private int CompareWithShort(uint[] value, uint shortValue)
		{
			// Compare walks value's length and indexes the 64-word constant, so value must not be
			// longer than 64 words.
			uint[] shortHugeInt = (uint[])value.Clone();
			shortHugeInt = HexToHugeInt(IntToHex(shortValue, 2));
			return Compare(value, shortHugeInt);
		}
        /// <summary>
        /// Возвращает bs в степени exponent по модулю module.
        /// </summary>
        /// <param name="bs"></param>
        /// <param name="exponent"></param>
        /// <param name="module"></param>
        /// <returns></returns>
        private uint[] ModPow(uint[] bs, uint[] exponent, uint[] module)
		{
			uint[] bsCopy=new uint[MAX_ARRAY_INDEX];
			uint[] exponentCopy=new uint[MAX_ARRAY_INDEX];
			uint[] result=new uint[MAX_ARRAY_INDEX];
			CopyHugeInts(ref bs, ref exponent, out bsCopy, out exponentCopy, out result);
			result[0]=1; 

			// A zero exponent gives "0", so the result stays 1.
			string expBin=HugeIntToBin(exponentCopy);
			if (expBin[expBin.Length-1]=='1')
			{
				result=bsCopy;
			}
			// The binary string is most-significant-first, so this walks the bits from the
			// second-lowest upward while bsCopy holds base^(2^k). Example: exponent 5 = "101":
			// result = b, then b^2 is skipped, then result = b * b^4 = b^5.
			for (int p=expBin.Length-2;p >=0 ;p--)
			{
				bsCopy = MulHugeInt(bsCopy,bsCopy); 
				bsCopy = Mod(bsCopy,module); 
				if(expBin[p] == '1') 
				{
					result = MulHugeInt(result, bsCopy); 
					result = Mod(result, module); 
				}
			}
			return result;
		}
        /// <summary>
        /// 
        /// </summary>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <param name="firstCopy"></param>
        /// <param name="secondCopy"></param>
        /// <param name="result"></param>
        private void CopyHugeInts(ref uint[] first, ref uint[] second, out uint[] firstCopy, out uint[] secondCopy, out uint[] result)
		{
			// The arrays hold value types, so Clone gives fully independent copies.
			firstCopy = (uint[])first.Clone();
			secondCopy = (uint[])second.Clone();

			result = new uint[MAX_ARRAY_INDEX];
		}
        /// <summary>
        /// Функция возвращает остаток от деления aHugeInt1 на aHugeInt2.
        /// Если aHugeInt1 меньше aHugeInt2, возвращает aHugeInt1, при равенстве возвращает пустой массив.
        /// </summary>
        /// <param name="aHugeInt1"></param>
        /// <param name="aHugeInt2"></param>
        /// <returns></returns>
        private uint[] Mod(uint[] aHugeInt1, uint[] aHugeInt2)
		{
			uint[] result=new uint [MAX_ARRAY_INDEX];
			uint[] aHugeInt1Copy = new uint[MAX_ARRAY_INDEX];
			uint[] aHugeInt2Copy = new uint[MAX_ARRAY_INDEX];
			uint[] mod=new uint[MAX_ARRAY_INDEX];
       
			CopyHugeInts(ref aHugeInt1, ref aHugeInt2, out aHugeInt1Copy, out aHugeInt2Copy, out result);
			switch (Compare(aHugeInt1Copy, aHugeInt2Copy))
			{
				case -1: return aHugeInt1;
				case 0: return new uint[0];
				case 1 : DivHugeInt(ref aHugeInt1, ref aHugeInt2, ref mod); return mod;
				default : return new uint[0];
			}
		}
        // Функция IsLowDwordZero проверяет, равен ли нулю младший разряд числа value
		// Возвращает true, если младший разряд равен нулю
        private bool IsLowDwordZero(uint [] value)
		{
			return value[0] == 0;
		}
        //-----------------------------------------------------------
        // Функция IntToHex переводит значение val в число hex.
        // Если длина результата меньше cn, то перед ним добавится символ 0
        //-----------------------------------------------------------
        public static string IntToHex(int val, int cn)
		{
			// Pads at most one zero. IntToHex(5, 2) gives "05", while IntToHex(5, 3) also gives
			// "05".
			string s = val.ToString("X");
			if (s.Length < cn)
            {
				s = "0" + s;
            }
			return s;
		}

        public string IntToHex(uint val, int cn)
        {
            string s = val.ToString("X");
            if (s.Length < cn)
            {
                s = "0" + s;
            }
            return s;
        }
        //--------------------------------------------------
        // Функция, которая определяет на входе в нее число value просто 
        // или сложно - 5 раз вызывая некоторые функции. Если задано большое 
        // число итераций (больше 10), то алгоритм выполняться будет долго .
        //--------------------------------------------------
        private bool IsSimpleNumber(uint[] value, ArrayList  divisors)
		{
			// Trial division runs first because it is cheap. The five probabilistic rounds run
			// only on survivors, and each round picks its own witness.
			bool result=CheckDivisors(value,divisors);
			if (result)
			{
				for(int l=1;l<=5;l++)
				{
					result=IsProbablePrime(value);
					if (!result)
					    {break;}
				}
			}
			return result;
		}
        // Метод для сравнения двух больших чисел aHugeInt1 и aHugeInt2 (одного массива с другим),
		//       // если число aHugeInt1 больше aHugeInt2, результат сравнения будет 1,
		//       // если числа равны - 0,
		//       // если число aHugeInt1 меньше aHugeInt2 -1
        //-----------------------------------------------------------
        public int Compare(uint[] aHugeInt1, uint[] aHugeInt2)
		{
			// Indexes aHugeInt2 with aHugeInt1's indices, so aHugeInt2 must be at least as long as
			// aHugeInt1.
			for(int i = aHugeInt1.Length-1; i >=0; i=i-1)
			{
				if ( aHugeInt1[i] > aHugeInt2[i] ) 
					return 1;
				
				if ( aHugeInt1[i] < aHugeInt2[i] ) 
					return -1;
			}
			return 0;
		}
        //---------------------------------------------------------------
        // Возвращает случайную шестнадцатеричную цифру
        //---------------------------------------------------------------
        private static int NextHexDigit()
        {
            byte[] buffer = new byte[1];
            rng.GetBytes(buffer);
            // Uses the low nibble of one random byte, so each value 0..15 is equally likely.
            return buffer[0] & 0x0F;
        }
        //---------------------------------------------------------------
        // Генерирует случайное число длиной bitLen бит в шестнадцатеричном виде,
		// старший бит числа установлен
		//---------------------------------------------------------------
		public string GenHugeInt(uint bitLen)
		{
			if (bitLen > MAX_KEY_LENGTH)
			{
				throw new  Exception("GenerateKeys: invalid key length");
			}
			string s = "";
			// Produces bitLen/4 - 1 random digits, then a top digit with bit 3 forced. Example:
			// bitLen 16 gives a value in 0x8000..0xFFFF. A bitLen that is not a multiple of 4
			// rounds down.
			for(int i = 0;i<((bitLen / 4)-1);i++)
			{
				s=NextHexDigit().ToString("X")+s;
			}
			s = ((uint)(NextHexDigit()|8)).ToString("X")+s;
			return s;
		}

        public string GenHugeInt(uint bitLen, uint[] res)
		{
			if (bitLen > MAX_KEY_LENGTH)
			{
				throw new  Exception("GenerateKeys: invalid key length");
			}
			string s = "";
			for(int i = 0;i<((bitLen / 4)-1);i++)
			{
				s=NextHexDigit().ToString("X")+s;
			}
			s = ((uint)(NextHexDigit()|8)).ToString("X")+s;
			res = HexToHugeInt(s);
			return s;			
		}
        //----------------------------------------------------------
        // Переводит большое число val в hex
        //----------------------------------------------------------
        public string HugeIntToHex(uint[] val)
        {
            // Each word becomes 8 hex digits, most significant first; leading zeros are then
            // stripped, and zero gives "0".
            int maxLngthInt = GetMaxIndex(val);
            string s = "";
            for (int i = 0; i < maxLngthInt; i++)
            {
                string tmp_s = val[i].ToString("X");
                while (tmp_s.Length < 8)
                    tmp_s = "0" + tmp_s;
                s = tmp_s + s;
            }
            if (s == "")
                return "0";
            while (s[0] == '0')
            {
                s = s.Remove(0, 1);
                if (s == "")
                    return "0";
            }
            return s;
        }

        public uint[] HexToHugeInt(string s)
		{
			uint[] result = new uint[MAX_ARRAY_INDEX];
			string tmpS;
			// The copy is padded below to a multiple of 8 digits so that each 8-character slice is
			// one word. "1F" becomes "0000001F".
			string ss=(string)s.Clone();

			//pad with zeros to obtaind properly formatted string of dwords
			while((ss.Length/8)*4*2!= ss.Length)
				ss = "0"+ss;

			//parse by dwords
			int i=0;
			// Digits beyond 64 words (512 hex digits) are ignored.
			while(ss != "" && i< MAX_ARRAY_INDEX)
			{

				tmpS=ss.Substring(ss.Length-8,8);
				// Each 8-digit slice fits in a long and is then truncated to its 32-bit word.
				result[i]=(UInt32) Int64.Parse(tmpS, System.Globalization.NumberStyles.AllowHexSpecifier);
				ss=ss.Substring(0,ss.Length-8);
				i++;
			}
			return result;
		}

        public string HugeIntToBin(uint[] val)
        {
            string res = "";
            // Emits 32 bits per significant word, most significant first, then strips leading
            // zeros. 5 gives "101"; zero gives "0".
            int maxLngthInt = GetMaxIndex(val);
            for (int i = 0; i < maxLngthInt; i++)
            {
                uint val2 = val[i];
                for (int j = 0; j < 32; j++)
                {
                    if (((val2 >> j) & 1) == 1)
                    {
                        res = "1" + res;
                    }
                    else
                    {
                        res = "0" + res;
                    }
                }
            }
            int index = res.IndexOf('1');
            if (index == -1)
            {
                res = "0";
            }
            else
            {
                res = res.Remove(0, index);
            }
            return res;
        }
        // Add numbers aHugeInt1 и aHugeInt2
        public uint[] AddHugeInt(uint[] aHugeInt1, uint[] aHugeInt2)
		{
			long  val11;
			uint flag=0;
			int i;
			// The word count comes from aHugeInt1 alone, and the carry travels word to word
			// through flag.
			int maxLngthInt=GetMaxIndex(aHugeInt1);
			uint[] result=new uint[MAX_ARRAY_INDEX];

			for(i=0;i<maxLngthInt;i++)
			{
				val11= (long)aHugeInt2[i]+(long)aHugeInt1[i]+flag;
				result[i] = LoDword(val11);
				// The high half of a two-word sum plus carry is always 0 or 1.
				flag = HiDword(val11);
			}
			
			return result;

		}

        private uint HiDword(long value)
		{
			return ((uint) (value >> 32));
		}

        private uint LoDword(long value)
		{
			return (uint) value;
		}
        //--------------------------------------------------
        // Функция SubHugeInt (aHugeInt1, aHugeInt2) возвращает разность 2х чисел  aHugeInt1-aHugeInt2
        //--------------------------------------------------
        public uint[] SubHugeInt(uint[] aHugeInt1, uint[] aHugeInt2)
		{
			long b;
			uint flag;
			int i;
			int maxLngthInt = GetMaxIndex(aHugeInt1);
			flag = 0;
			uint[] result = new uint[MAX_ARRAY_INDEX];
			for( i = 0; i < maxLngthInt; i++)
			{
				b= (long) aHugeInt1[i] - (long)aHugeInt2[i] - flag;
				result[i] = LoDword(b);
				flag = HiDword(b);
				// A negative difference has all ones in its high dword, and 0 minus that is 1, so
				// the borrow is 0 or 1. Example: 0 - 1 gives word 0xFFFFFFFF and borrow 1.
				flag = 0 - flag;
			}
			return result;
		}
		// Перевод строки binStr в двоичной записи в большое число
		//--------------------------------------------------
		// Bin to HugeInt
		//--------------------------------------------------
		private void BinToHugeInt(string binStr, out uint[] result)
		{
			int j;
			int i;
			string aStr = (string) binStr.Clone();
			result = new uint[MAX_ARRAY_INDEX];
			// Pads to at least one word and to a multiple of 32 bits, then fills from the highest
			// word down. "101" gives word 0 = 5.
			while (aStr.Length<32)
			{
				aStr="0"+aStr;
			}
			while (aStr.Length/32*32!= aStr.Length)
			{
				aStr="0"+aStr;
			}
			j=(int)aStr.Length/32-1;
			while (aStr!= "")
			{
				string s=aStr.Substring(0,32);
				for(i=0;i<32;i++)
				{
					if (s[i]=='1')
					{
						uint bit=((uint)1) << (int)(32-i-1);
						result[j] = bit | result[j];
					}	
				}
				aStr = aStr.Remove(0,32);
				j--;
				if (j < 0)
				{
					break;
				}
			}
		}
        //---------------------------------------------------------
		// Функция ShlHugeInt Возвращает значение числа val, множится на два в двоичном 
		//   разрядности по формуле count раза. shift significance left
		//   count указывает, сколько "0" необходимо добавить в конец значения val,
		//  при условии, что разрядность следует считать в двоичном виде 
        //---------------------------------------------------------
        public uint[] ShlHugeInt(uint[] val, int count)
		{
			string s= HugeIntToBin(val);
			uint[] result = new uint[MAX_ARRAY_INDEX];
			for (int i = 0; i < count; i++)
			{
				s += "0";
			}
			// Bits above 512 binary digits are dropped from the top, so the result wraps modulo
			// 2^512.
			while(s.Length > MAX_KEY_LENGTH)
			{
				s = s.Remove(0, 1);
			}
			BinToHugeInt(s, out result);
			return result;
		}
		//--------------------------------------------------------------------
		// Функция ShrHugeInt возвращает значения числа val, деленного на два  
		// в двоичном. разрядности по формуле Count раза. 
		// shift significance right
		// Count указывает, сколько двоичных символов отбросить с правого конца
		// val.  При условии, что разрядность следует считать в двоичном виде 
		// и верхняя разрядность сохраняется.
        //---------------------------------------------------------------------
        public uint[] ShrHugeInt(uint[] val, int count)
		{
			string s= HugeIntToBin(val);
			uint[] result = new uint[MAX_ARRAY_INDEX];
			// Shifting out every bit leaves an empty string, which BinToHugeInt pads to zero.
			if (count > s.Length)
			{
				return result;
			}
			else
			{
			s= s.Substring(0,s.Length - count);
			}
			BinToHugeInt(s, out result);
			return result;
		}
		// Функция MulHugeInt вычисляет произведение переменных aHugeInt1 и aHugeInt2
        public uint[] MulHugeInt(uint[] aHugeInt1, uint[] aHugeInt2)
		{
			int maxLenInt1 = aHugeInt1.Length;
			int maxLenInt2 = aHugeInt2.Length;

			// The product array is len1 + len2 - 1 words, capped at 64, so the product is
			// truncated to 64 words and can be shorter than 64 when the inputs are short.
			int maxLngthInt = maxLenInt1 + maxLenInt2 - 1;
			if (maxLngthInt > MAX_ARRAY_INDEX)
			{
				maxLngthInt = (int) MAX_ARRAY_INDEX;
			}

			uint[] result = new uint[maxLngthInt];
			for (int i = 0; i < maxLenInt1; i++)
			{
				uint flag = 0;
				int j = 0;
				for (; j < maxLenInt2; j++)
				{
					if (i+j < maxLngthInt)
					{
						// The sum can reach 2^64 - 1, which is beyond long's range. In the default
						// unchecked context it wraps, and LoDword/HiDword still read the correct
						// halves from the bit pattern.
						long  X = ((long)aHugeInt1[i] * (long)aHugeInt2[j]) + result[i + j] + flag;
						result[i + j] = LoDword(X);
						flag = HiDword(X);
					}
				}
				if (i+j < result.Length)
				{
					result[i + j] = flag;
				}
			}
			return result;
		}
        //--------------------------------------------------------------------------
		// Один шаг уточнения обратной величины reciprocal ~ scale / divisor.
		// Возвращает true, когда значение reciprocal перестает расти.
        //--------------------------------------------------------------------------
        private bool NewtonStep(ref uint[] reciprocal, uint[] dividend, uint[] divisor, uint[] scale, string scaleHex )
		{
			// Newton step for reciprocal r ≈ scale/divisor: r += r*(scale - divisor*r)/scale,
			// where dividing by scale = 16^k is done by dropping k hex digits.
			uint[] n = new uint[MAX_ARRAY_INDEX];
			n = MulHugeInt(divisor, reciprocal);
			n = SubHugeInt(scale, n);
			n = MulHugeInt(n, reciprocal);
			string o = HugeIntToHex(n);
			// scaleHex has k+1 digits, so keeping o.Length - k digits divides by 16^k. The clamps
			// keep Substring within range.
			int p = o.Length - scaleHex.Length + 1;
			if (p >= o.Length)
			{
				p = o.Length-1;
			}
			if (p < 0)
			{
				p = 0;
			}
			o = o.Substring(0, p);
			n = HexToHugeInt(o);
			n = AddHugeInt(reciprocal, n);
			// True once the correction adds nothing, which ends the loop in DivHugeInt.
			bool q=Compare(reciprocal, n) >= 0;
			reciprocal = n;
			return q;
		}
        //------------------------------------------
        // Функция DivHugeInt делит aHugeInt1 на aHugeInt2 и 
        //возвращает частное, остаток от деления записывается в divMod. 
        //------------------------------------------
        public uint[] DivHugeInt(ref uint[] aHugeInt1, ref uint[] aHugeInt2, ref uint[] divMod)
		{
			uint[] result = new uint[MAX_ARRAY_INDEX];
			divMod = new uint[MAX_ARRAY_INDEX];

			uint[] aHugeInt1Copy = new uint[MAX_ARRAY_INDEX];
			uint[] aHugeInt2Copy = new uint[MAX_ARRAY_INDEX];
			switch (Compare(aHugeInt1, aHugeInt2)) 
			{
				case -1: return result;
				// Equal operands give quotient 1 with a zero remainder.
				case 0: result[0] = 1; return result;
				case 1 : CopyHugeInts(ref aHugeInt1, ref aHugeInt2, out aHugeInt1Copy, out aHugeInt2Copy, out result);
					break;
			}
			
			uint[] reciprocal = new uint[MAX_ARRAY_INDEX];
			uint[] scale = new uint[MAX_ARRAY_INDEX];
			string dividendHex = HugeIntToHex(aHugeInt1Copy);
			StringBuilder scaleHex = new StringBuilder(dividendHex.Length);
			// scale is 16^k, where k is the dividend's hex digit count. Dividend 0x3E8 (1000)
			// gives scale 0x1000.
			scaleHex.Append('0', dividendHex.Length);		//толковать length(adividendCopy)  как количество нулей
			scaleHex.Insert(0, '1');
			
			scale=HexToHugeInt(scaleHex.ToString());
			
			string divisorHex =HugeIntToHex(aHugeInt2Copy);
			// The starting reciprocal is 16^(k-m) for a divisor of m hex digits. Dividing 0x3E8 by
			// 7 starts at 0x100 (256), below 4096/7 ≈ 585.
			int zeroCount = scaleHex.Length - divisorHex.Length - 1;
			
			System.Text.StringBuilder reciprocalHex = new System.Text.StringBuilder(zeroCount);
			reciprocalHex.Append('0', zeroCount);
			reciprocalHex.Insert(0, '1');

			reciprocal=HexToHugeInt(reciprocalHex.ToString());

			// The body is empty; NewtonStep in the condition does all the work.
			do // цикл уточнения обратной величины делителя
			{
			}while (!NewtonStep(ref reciprocal,aHugeInt1Copy,aHugeInt2Copy,scale,scaleHex.ToString()));

			reciprocal = MulHugeInt(aHugeInt1Copy, reciprocal);
			string quotientHex= HugeIntToHex(reciprocal);
			// Quotient = dividend * reciprocal / 16^k, again by dropping k hex digits.
			int quotientLength = quotientHex.Length - scaleHex.Length + 1;
			if (quotientLength < 0)
			{
				quotientLength = 0;
			}
			quotientHex = quotientHex.Substring(0, quotientLength);
			result = HexToHugeInt(quotientHex);
			
			reciprocal=MulHugeInt(aHugeInt2Copy,result);
			divMod = SubHugeInt(aHugeInt1Copy,reciprocal);

			// The reciprocal can undershoot, so the quotient is raised by one while the remainder
			// is still at least the divisor, at most 31 times.
			int attempts = 30;
			while (Compare(divMod ,aHugeInt2Copy) >=0)
			{
				if (attempts < 0)
				{
					return result;
				}
				result=IncHugeInt(result,1);
				divMod=SubHugeInt(divMod,aHugeInt2Copy);
				attempts--;
			}
			return result;
		}
        //------------------------------------------
        // Функция IncHugeInt возвращает значение, 
        // которое будет result=result+count.
        //------------------------------------------
        public uint[] IncHugeInt(uint[] aHugeInt1, int count)
		{
			return AddShort(aHugeInt1,count);
		}
        //-----------------------------------
        // Метод AddShort производит увеличение большого числа
        //  value на count.
        //-----------------------------------
        private uint[] AddShort(uint[] value, int count)
		{
			long sum;
			uint carry=0;
			int m, n;
			uint[] result=new uint[MAX_ARRAY_INDEX];
			n=GetMaxIndex(value);
			n++;
			// Covers one word past the highest non-zero word so a carry can land there, without
			// running past the array. Example: [0xFFFFFFFF] + 1 gives [0, 1].
			n = Math.Min(n, value.Length);
			for (m=0;m < n ;m++)
			{
				sum=value[m]+count+ carry;
				result[m]=LoDword(sum);
				carry=HiDword(sum);
				// count is added only to word 0; higher words receive just the carry.
				count=0;
			}
			return result;
		}
        //--------------------------------------------------------
		//  Определить количество значащих элементов массива val
		//  Проходит массив с конца; if элемент <> 0, то выводим его длину
        //--------------------------------------------------------
        public int GetMaxIndex(uint[] val)
		{
			// Returns the number of words up to and including the highest non-zero word, and 0 for
			// zero.
			int maxLngthInt = 0;
			for (int i=val.Length-1; i >= 0 ; i--)
			{
				if (val[i] != 0)
				{
					maxLngthInt = i + 1;
					return maxLngthInt;
				}
			}
			return maxLngthInt;
		}
        //--------------------------------------------------------
		// Функция DecHugeInt возвращает значение, в котором 
        // result=result-count.
        //--------------------------------------------------------
        public uint[] DecHugeInt(uint[] aHugeInt1, int count)
		{
			return SubShort(aHugeInt1,count);
		}
        //------------------------------------------
        // Метод SubShort, производит уменьшение 
        // большого числа value на count.
        //------------------------------------------
        private uint[] SubShort(uint[] value, int count)
		{
			long difference;
			uint borrow;
			uint[] result = new uint[MAX_ARRAY_INDEX];
			int n = GetMaxIndex(value);
			borrow = 0;
			for(int o = 0; o <= n; o++)
			{
				difference=value[o]-count-borrow;
				result[o]=LoDword(difference);
				borrow=HiDword(difference);
				count=0;
				// Borrow turns into 0 or 1 as in SubHugeInt. Example: [0, 1] - 1 gives
				// [0xFFFFFFFF, 0].
				borrow=0-borrow;
			}
			return result;
		}
		// Метод PowHugeInt, выполняет возведение в целую положительную степень числа bs.
		//        /// <param name="bs">Число bs, которое мы возводим в степень exponent</param> 
		//        /// <param name="exponent">Степень exponent </param> 
		//        /// <returns>Возвращает результат </returns>
        public uint[] PowHugeInt(uint[] bs, uint[] exponent)
		{
			// Same bit walk as ModPow but with no modulus, so the result is truncated to 64 words.
			uint[] result = new uint[MAX_ARRAY_INDEX];
			result[0] = 1;
			string s = HugeIntToBin(exponent); //Двоичное представление
			                    // Проверяем нечетность последней цифры  степени
			if (s[s.Length-1] == '1')
			{
				result = bs;
			}

			int count = s.Length - 2;
			if (count < 0)
			{
				count = 0;
			}
			for (int i = count; i >= 0; i--)
			{
				bs = MulHugeInt(bs, bs);
				if (s[i] =='1')
				{
					result = MulHugeInt(result, bs);
				}
			}
			return result;
		}

        // Вычеркивает из решета sieve все числа, кратные prime (решето Эратосфена).
		private void SieveMultiples(int prime, int maxDigit, bool[] sieve)
		{
			// Starts at 2*prime so the prime itself stays marked.
			for (int l = 2 * prime; l <= maxDigit; l += prime) 
			{
				sieve[l] = false;
			}
		}

        public void GetSimpleNumbersList(ArrayList  aSimpNumLst, int maxDigit)
		{
			bool[] res=new bool[maxDigit+1];
			for(int i=1;i<=maxDigit;i++)
			{
				res[i]=true;
			}

			for(int i=2;i <= maxDigit;i++)
			{
				if (res[i]) 
					SieveMultiples(i,maxDigit, res);
			}
			
			if (aSimpNumLst == null)
			{
				aSimpNumLst=new ArrayList();
			}
			aSimpNumLst.Clear();
			// Starts at 2, so 1 never enters the list even though its slot is true.
			for(int j=2;j<res.Length; j++)
			{
				if (res[j])
				{
					aSimpNumLst.Add(j);
				}
			}

		}

        private void SetBoundBits(int highIndex, uint[] value)
		{
			value[0] = value[0] | 0x00000001;// make the number odd
			value[highIndex] = value[highIndex] | 0x80000000; // set the highest bit

		}

        public uint[] GetSimpleNumber(uint[] aHugeInt, uint bitLen)
		{
			if ( bitLen > MAX_KEY_LENGTH)
			{
				throw new  Exception("GenerateKeys: invalid key length");
			}
			terminate = false;

			uint[] aHugeIntCopy = (uint[])aHugeInt.Clone();

			// Index of the top word for bitLen. 512 bits gives word 15.
			uint i = Math.Min(bitLen / 32 - 1, MAX_ARRAY_INDEX);
			
			SetBoundBits((int)i, aHugeIntCopy);
			bool done = false;
			int i2 = 1;
			ArrayList  divisors = new ArrayList ();
			GetSimpleNumbersList(divisors, 10000);	//fills the list with prime numbers
			// Drops 2, because candidates are always odd.
			divisors.RemoveAt(0);
			
			while(!done)
			{
				done = IsSimpleNumber(aHugeIntCopy, divisors);
				if (!done)
				{
					// Steps by 2 so the candidate stays odd.
					aHugeIntCopy = IncHugeInt(aHugeIntCopy, 2);
				}
				i2++;
				if (i2 > 2147483646)
				{
					throw new  Exception("GetSimpleDigit: can not find simple HugeInt");
				}
				
				if (terminate)
				{
					break;
				}
			}
			return aHugeIntCopy;			
		}
		// Метод Decrypt. расшифровывает шифрованную строчку.
        public string RSADecrypt(string s, uint[] Module, uint[] PrivExp, bool unicode)
		{
			uint[] HexInt;
			uint[] HugeInt;
			string res1 = s;
			string res3;
			string decArray = ""; 
			
			HexInt=new uint[MAX_ARRAY_INDEX];
			HugeInt=new uint[MAX_ARRAY_INDEX];
			
			//while передачи s 
			while (res1!="")
			{
				//-------------
				//controlling input string at error while enter of data
				int index1=res1.IndexOf('|');
				// A leading separator is skipped before the block is taken.
				if (index1==0)
				{
					res1 = res1.Remove(0, 1);
					index1=res1.IndexOf('|');
				}
				// The last block has no trailing separator, so one is appended to find its end.
				if (index1==-1)
				{
					res1=res1+"|";
					index1=res1.Length;
				}

				res3=res1.Substring(0, index1);
				if (res3.IndexOf('|')!=-1)
				{
					res3=res3.Replace("|","");
				}
				//-------------
				if (res1.Length!=index1 )
				{
					res1=res1.Remove(0, index1+1);
				}
				else
				{
					res1="";
				}
				
				HexInt=HexToHugeInt(res3);
				// Plaintext block = ciphertext^PrivExp mod Module.
				HugeInt= ModPow(HexInt, PrivExp, Module);
				decArray=decArray+this.HugeIntToStr(HugeInt, unicode);
			}
			return decArray;
		}
        //--------------------------------------------------------
        // Converts an UnlimitedInt into a string, where each 8th bit is a character
        //--------------------------------------------------------
        public string HugeIntToStr(uint[] val, bool unicode)
		{
			ArrayList  byteList=new ArrayList ();
			byte symbByte;
			string result = "";
			char[] resAsChar;
				
			// Reads words from the top and bytes from high to low; zero bytes are skipped. The
			// final Reverse restores the order built by StrToHugeInt.
			for (int l = val.Length-1; l >=0; l--)
			{
				if (val[l] != 0)
				{
					for (int k = 3; k >= 0; k--)
					{
						symbByte = (byte)(val[l] >> (8 * k));
						if (symbByte != 0)
						{
							result += System.Convert.ToChar(symbByte).ToString();
							byteList.Add(symbByte);
						}
					}
				}
			}
			if (unicode)
			{
				// Encoding.Default here must match the encoding StrToHugeInt used for the same
				// text.
				Decoder baseDecoder = System.Text.Encoding.Default.GetDecoder();
				resAsChar = new char[baseDecoder.GetCharCount((byte[])byteList.ToArray(typeof(byte)), 0, byteList.Count)] ;
				baseDecoder.GetChars((byte[])byteList.ToArray(typeof(byte)), 0, byteList.Count, resAsChar ,0);
			}
			else
			{
				resAsChar=result.ToCharArray();
			}
			System.Text.StringBuilder sb=new System.Text.StringBuilder();
			System.Array.Reverse(resAsChar);
			sb.Append(resAsChar);
			return sb.ToString();
		}
		// Метод Encrypt выполняет шифровку строки s. 
		//        /// <param name="s">Строка, которую нужно зашифровать</param> 
        public string RSAEncrypt(string s, uint[] module, uint[] pubExp, bool unicode)
		{
			int maxStrLen;
			string res = "";
			string buffStr = s;
			string tmpStr;
			uint[] HexInt=new uint[MAX_ARRAY_INDEX];
			uint[] HugeInt=new uint[MAX_ARRAY_INDEX];
           
			try
			{
				//проверим длину
				if (this.HugeIntToBin(module).Length > 512)
				{
					// The modulus may be at most 512 bits.
					throw new  Exception("Invalid length");
				}
				// Each block has one byte fewer than the modulus, so its value stays below the
				// modulus. A 512-bit modulus has 128 hex digits, giving 63 characters per block.
				maxStrLen = HugeIntToHex(module).Length / 2 - 1;
				while (buffStr != "")
				{
					//формируем строку, которую мы собираемся шифровать
					if (buffStr.Length >= maxStrLen)
					{
						tmpStr = buffStr.Substring(0, maxStrLen);
						buffStr = buffStr.Remove(0, maxStrLen);
					}
					else 
					{
						tmpStr = buffStr;
						buffStr = "";
					}
					//Получаем тип  HuginInt из строки
					HexInt = StrToHugeInt(tmpStr, unicode);
					//Шифровка с использованием открытого ключа
					HugeInt = ModPow(HexInt, pubExp, module);
					//снова перевод в строку
					res = res + this.HugeIntToHex(HugeInt) + "|";
				}
				///delete last '|'
				if (res.IndexOf('|')== res.Length-1)
				{
					res = res.Remove(res.Length-1, 1);
				}
			}
			catch (Exception)
			{
			}
			// Any exception above yields whatever was built so far, possibly empty.
			return res;
		}
        //NOTE: Inner Function StrToHugeInt
		//------------------------------------------------
		//  Convert from string to hextoint
		//------------------------------------------------
		private uint[] StrToHugeInt(string s, bool unicode)
		{
			uint[] res= new uint[MAX_ARRAY_INDEX];
			string tmpStr;
			char[] resAsChar;
			string buffStr;
			byte tmpByte;
			int mainCounter = 0;
		
			if (unicode)
			{ //Кодировка Уникод? иначе ASCII
				byte[] resAsByte=System.Text.Encoding.Default.GetBytes(s);
				resAsChar=new char[resAsByte.Length];
				for (int i = 0; i < resAsByte.Length; i++)
				{
					// Each encoded byte becomes one char, so the later byte cast recovers it
					// exactly.
					resAsChar[i] = (char) resAsByte[i];
				}
			}
			else
			{
				resAsChar=s.ToCharArray();
			}

			// After reversal, taking 4 chars from the end packs s[0] into the lowest byte of word
			// 0. "ABCDE" gives word 0 = 'D','C','B','A' from high to low, and word 1 = 'E'.
			System.Array.Reverse(resAsChar);
			System.Text.StringBuilder sb=new System.Text.StringBuilder();
			sb.Append(resAsChar);
			buffStr = sb.ToString();
        

			while (buffStr != "")
			{
				//заполняем тетраду, если длина строки меньше 4, то length(tmpStr)равна этому кол-ву			
				if (buffStr.Length <=4 )
				{
					tmpStr = buffStr;		
					buffStr = "";
				}
				else
				{
					tmpStr=buffStr.Substring(buffStr.Length - 4 ,4);
					buffStr = buffStr.Remove(buffStr.Length - 4, 4);
				}

				for (int i1 = 0; i1 < tmpStr.Length; i1++)
				{
					tmpByte = (byte) tmpStr[i1];
					res[mainCounter] = ((uint) tmpByte << (((tmpStr.Length-i1-1)*8)) )|  res[mainCounter];
				}
				mainCounter++;

				if (mainCounter > 64 )
				{
					break;
				}
			}
			return res;
		}
	}
}
